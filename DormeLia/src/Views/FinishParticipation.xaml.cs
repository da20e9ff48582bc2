/*
 * Page that builds its compiled XAML layout bound to a new FinishParticipationViewModel.
 */
using DormeLia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DormeLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinishParticipation : ContentPage
    {
        public FinishParticipation()
        {
            // Set before InitializeComponent, so the XAML bindings find the view model as they are
            // created.
            BindingContext = new FinishParticipationViewModel();
            InitializeComponent();
        }
    }
}
