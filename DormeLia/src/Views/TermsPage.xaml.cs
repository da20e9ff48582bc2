namespace DormeLia.Views
{
    using DormeLia.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsPage : ContentPage
    {
        /// <summary>
        /// Shows the terms of participation; showButton shows or hides the back button, as on
        /// the data protection detail page.
        /// </summary>
        public TermsPage(bool showButton)
        {
            InitializeComponent();
            BindingContext = new TermsViewModel(showButton);
        }
    }
}
