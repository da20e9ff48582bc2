/*
 * Shows the support page, binds it to a new SupportViewModel, and puts keyboard focus on the name
 * entry each time the page appears.
 */
using DormeLia.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using R = DormeLia.Resx;
using VM = DormeLia.ViewModels;

namespace DormeLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportPage : ContentPage
    {
        public SupportPage()
        {
            // Set before InitializeComponent, so XAML bindings find their source as soon as they
            // are created.
            BindingContext = new VM.SupportViewModel();
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The cursor goes to the name entry when the page opens.
            EditName.Focus();
        }
    }
}
