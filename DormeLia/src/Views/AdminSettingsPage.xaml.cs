/*
 * Admin settings page bound to its own new AdminSettingsViewModel.
 */
using DormeLia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DormeLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminSettingsPage : ContentPage
    {
        public AdminSettingsPage()
        {
            // Set first, so XAML-created controls inherit this context.
            BindingContext = new AdminSettingsViewModel();
            InitializeComponent();
        }
    }
}
