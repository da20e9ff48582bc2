using DormeLia.Resx;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace DormeLia.Views
{
    /// <summary>
    /// Popup shown while a login or upload runs; without a text it shows the loading text.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingSpinner : PopupPage
    {
        public LoadingSpinner(string text = null)
        {
            InitializeComponent();
            TextLabel.Text = text ?? AppResources.Loading;
        }
    }
}
