using DormeLia.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DormeLia.Views
{
    /// <summary>
    /// Information view about how to login into the app from an existing account.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginInfoPage : ContentPage
    {
        /// <summary>
        /// Each page instance gets its own view model.
        /// </summary>
        public LoginInfoPage()
        {
            InitializeComponent();
            // Set after InitializeComponent so the button's SubmitCommand binding resolves against
            // this view model.
            BindingContext = new LoginInfoViewModel();
        }
    }
}
