/*
 * Builds a compiled-XAML content page whose bindings read from a view model created with the
 * caller's showButton flag.
 */
namespace DormeLia.Views
{
    using DormeLia.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataProtectionDetailPage : ContentPage
    {
        public DataProtectionDetailPage(bool showButton)
        {
            InitializeComponent();
            var viewModel = new DataProtectionDetailPageViewModel(showButton);
            // Assigned after InitializeComponent, so the XAML-defined controls exist before their
            // bindings point at this view model.
            BindingContext = viewModel;
        }
    }
}
