/*
 * Builds the error screen with a navigation bar, binding a new error view model before loading the
 * XAML layout.
 */
using DormeLia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DormeLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorPage : ContentPage
    {
        public ErrorPage()
        {
            NavigationPage.SetHasNavigationBar(this, true);

            // Set before InitializeComponent so the XAML bindings resolve against this view model
            // as soon as they are created.
            this.BindingContext = new ErrorPageViewModel();

            InitializeComponent();
        }
    }
}
