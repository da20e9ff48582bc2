/*
 * Builds a compiled-XAML page bound to a DataProtectionViewModel; both convenience constructors
 * create that view model and chain to the third, which loads the XAML, then sets the binding
 * context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using DormeLia.ViewModels;
using DormeLia.Resx;

namespace DormeLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataProtectionPage : ContentPage
    {
        /// <summary>
        /// Same as calling the bool overload with false.
        /// </summary>
        public DataProtectionPage()
            : this(new DataProtectionViewModel(false))
        {
        }

        public DataProtectionPage(bool showButton)
            : this(new DataProtectionViewModel(showButton))
        {
        }

        public DataProtectionPage(DataProtectionViewModel viewModel)
        {
            InitializeComponent();

            this.BindingContext = viewModel;
        }
    }
}
