/*
 * Code-behind for an info page that attaches a new view model, then loads its compiled XAML
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DormeLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPage : ContentPage
    {

        public InfoPage()
        {
            // Setting the context first means bindings created during InitializeComponent resolve
            // against the view model straight away.
            BindingContext = new ViewModels.InfoViewModel();
            InitializeComponent();


        }
    }
}
