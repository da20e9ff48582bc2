using DormeLia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DormeLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewReferenceDay : ContentPage
    {
        /// <summary>
        /// The caller's kind is handed on to the view model.
        /// </summary>
        public NewReferenceDay(CallNewReferenceDay callType)
        {
            // BindingContext is set before InitializeComponent, so compiled bindings find the view
            // model on first load.
            BindingContext = new NewReferenceDayViewModel(callType);
            InitializeComponent();
        }
    }
}
