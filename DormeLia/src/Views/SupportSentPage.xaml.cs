/*
 * Shows the compiled XAML page, with its bindings backed by a new SupportSentViewModel for each
 * page instance.
 */
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DormeLia.Controllers;
using DormeLia.BLL;
using DormeLia.Common;

using DormeLia.ViewModels;

namespace DormeLia.Views {
  [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
  public partial class SupportSentPage : ContentPage {
    public SupportSentPage() {

      // Set before InitializeComponent so bindings built while the XAML loads already find this
      // view model.
      BindingContext = new SupportSentViewModel();
      InitializeComponent ();
    }
  }
}
