/*
 * Page code that gives each new page a fresh FAQViewModel as binding context, then loads its
 * compiled XAML.
 */
using DormeLia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DormeLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FAQPage : ContentPage
    {
        public FAQPage()
        {
            // Assigned before InitializeComponent, so XAML bindings resolve against this view
            // model when first created.
            BindingContext = new FAQViewModel();
            InitializeComponent();
        }
    }
}
