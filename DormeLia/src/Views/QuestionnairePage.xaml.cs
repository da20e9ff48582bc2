/*
 * Shows a web-based questionnaire whose view model is built from the given url. Data that the
 * page's JavaScript sends through the registered callback goes to the view model on the main
 * thread. After navigation events, the page script `progressToApp()` is queried, and its
 * percentage is scaled into the progress bar.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using DormeLia.Controls;

namespace DormeLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionnairePage : ContentPage
    {
        ViewModels.QuestionnaireViewModel vm;

        public QuestionnairePage(string url)
        {
            vm = new ViewModels.QuestionnaireViewModel(url);
            // BindingContext is assigned before InitializeComponent, so XAML bindings resolve
            // against the view model from the start.
            BindingContext = vm;

            InitializeComponent();

            // This needs webViewElement, which exists only after InitializeComponent has run.
            webViewElement.RegisterAction(callBackData => DisplayDataFromJavascript(callBackData));
        }

        void DisplayDataFromJavascript(string data)
        {
            // The returned task isn't awaited, so this method returns before the view model
            // handles the data.
            Device.InvokeOnMainThreadAsync(() => { vm.HandleWebViewInput(data); });
        }

        private async void webViewElement_Navigated(object sender, WebNavigatedEventArgs e)
        {
            var Progress = await webViewElement.EvaluateJavaScriptAsync("progressToApp()");
            double val = -1;

            bool isNumeric = Double.TryParse(Progress, out val);
            if (isNumeric)
            {
                // The script reports a percentage, for example "40" becomes 0.4; a non-numeric
                // result leaves the bar unchanged.
                val = val / 100;
                Progressbar.Progress = val;
            }

        }

        private async void webViewElement_Navigating(object sender, WebNavigatingEventArgs e)
        {
            var Progress = await webViewElement.EvaluateJavaScriptAsync("progressToApp()");
            double val = -1;

            bool isNumeric = Double.TryParse(Progress, out val);
            if (isNumeric)
            {
                val = val / 100;
                Progressbar.Progress = val;
            }
        }

        private async void webViewElement_ReloadRequested(object sender, WebNavigatingEventArgs e)
        {
            var Progress = await webViewElement.EvaluateJavaScriptAsync("progressToApp()");
            double val = -1;

            bool isNumeric = Double.TryParse(Progress, out val);
            if (isNumeric)
            {
                val = val / 100;
                Progressbar.Progress = val;
            }
        }
    }
}
