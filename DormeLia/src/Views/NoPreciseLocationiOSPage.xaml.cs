/*
 * Shows a page whose own newly created view model becomes its binding context before the compiled
 * XAML layout loads.
 */
using Footprints.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DormeLia.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoPreciseLocationiOSPage : ContentPage {
        public NoPreciseLocationiOSPage() {
            // Each page instance gets its own view model.
            var vm = new NoPreciseLocationiOSViewModel();
            BindingContext = vm;
            InitializeComponent();
        }
    }
}
