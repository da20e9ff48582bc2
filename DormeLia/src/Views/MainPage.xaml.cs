using DormeLia.ViewModels;
using System;
using System.Windows;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DormeLia.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        MainViewModel vm = new MainViewModel();
        public MainPage()
        {

            // The NavigationPage's own title bar is shown.
            NavigationPage.SetHasNavigationBar(this, true);

            // The context is set before InitializeComponent so the XAML bindings find the view
            // model as they are created.
            this.BindingContext = vm;

            InitializeComponent();

            // Coming back from the background also reloads the data, the same as when the screen
            // appears.
            App.Resumed += HandleResumed;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            vm.OnAppearing();
        }
        void HandleResumed(object sender, EventArgs e)
        {
            vm.OnAppearing();
        }
    }
}
