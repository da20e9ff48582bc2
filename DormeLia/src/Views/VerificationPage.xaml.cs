/*
 * Code-behind for a Xamarin.Forms page that loads its XAML layout and binds it to a new
 * VerificationViewModel for each page instance.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DormeLia.ViewModels;

namespace DormeLia.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class VerificationPage : ContentPage
  {
    private VerificationViewModel vm;

    public VerificationPage()
    {
      InitializeComponent();
      vm = new VerificationViewModel();
      // Bindings declared in the XAML resolve against this view model.
      this.BindingContext = vm;
    }
  }
}
