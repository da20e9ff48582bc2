/*
 * Builds a compiled-XAML Xamarin.Forms page bound to a new VerificationFailedViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DormeLia.ViewModels;

namespace DormeLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerificationFailedPage : ContentPage
    {
        public VerificationFailedPage()
        {
            // Assigned before InitializeComponent, so the XAML bindings resolve against this view
            // model as elements load.
            this.BindingContext = new VerificationFailedViewModel();
            InitializeComponent();
        }
    }
}
