/*
 * Page that binds to a new FinishParticipationReasonViewModel and focuses the reason editor
 * whenever it appears.
 */
using DormeLia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DormeLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinishParticipationReasonPage : ContentPage
    {
        public FinishParticipationReasonPage()
        {
            // The context is set before the XAML loads, so bindings can resolve against the view
            // model as soon as they are created.
            BindingContext = new FinishParticipationReasonViewModel();
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, including returns from other pages, not only the
            // first showing.
            ReasonEditor.Focus();
        }
    }
}
