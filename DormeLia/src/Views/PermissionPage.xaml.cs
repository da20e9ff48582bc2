/*
 * Builds a XAML page whose bindings read from a permission view model made with the caller's
 * precise-location flag.
 */
using DormeLia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DormeLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PermissionPage : ContentPage
    {
        public PermissionPage(bool onlyPreciseLocation)
        {
            var context = new PermissionViewModel(onlyPreciseLocation);
            InitializeComponent();

            // Set after InitializeComponent, so the loaded XAML elements inherit this context.
            BindingContext = context;
        }
    }
}
