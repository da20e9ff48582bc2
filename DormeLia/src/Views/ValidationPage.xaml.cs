/*
 * Hosts a web view page and hands it a bearer token through the page's JavaScript function
 * getJwtToken. Each navigation that starts before the token has been sent reuses the token held in
 * ApiConnection, or fetches a new one with the logged-in user's credentials. It then starts a
 * background retry loop that keeps calling the script until the page answers "true". The fields
 * _token, _tokenSent and _tokenreceived are shared by the navigation handler, the loop and
 * CallScript. Data the page sends back is passed to the view model one message at a time on the
 * main thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Xaml;
using DormeLia.ViewModels;
using DormeLia.Controls;
using DormeLia.BLL_APIServices;
using DormeLia.Common.Model;
using DormeLia.Common.Resources;
using Sentry;
using DormeLia.BLL_Track;

namespace DormeLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValidationPage : ContentPage
    {
        private ValidationViewModel vm;
        private bool scriptStarted;
        private bool _tokenSent;
        private bool _tokenreceived;
        private string _token;

        public ValidationPage(string url)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            vm = new ValidationViewModel(url);
            BindingContext = vm;
            InitializeComponent();

            // Registers DisplayDataFromJavascript as the callback for data coming from the web
            // view.
            webViewElement.RegisterAction(DisplayDataFromJavascript);
            webViewElement.Navigating += WebViewElement_Navigating;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Cleared on every appearance, so the next navigation checks the token again.
            _tokenSent = false;
        }

        private async void WebViewElement_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (!_tokenSent)
            {
                if (string.IsNullOrEmpty(_token))
                {
                    // Reuses the token already stored in ApiConnection; a new one is requested
                    // only when that is empty.
                    _token = ApiConnection.BearerToken;
                    if (string.IsNullOrEmpty(_token))
                    {
                        try
                        {
                            await ApiConnection.Init(AppResourcesLib.JsonFile);
                            _token = await ApiConnection.GetTokenAsync(DormeLia.BLL_Track.Login.AppUser.Username, DormeLia.BLL_Track.Login.AppUser.Password);
                            ApiConnection.BearerToken = _token;
                            // A freshly fetched token is stored in ApiConnection with its expiry,
                            // so other callers can reuse it.
                            ApiConnection.TokenExpiryDate = DateTime.Now.AddSeconds(ApiConnection.CookielifetimeSeconds);
                        }
                        catch (Exception ex)
                        {
                            // Without a token the retry loop below asks for one again.
                            SentrySdk.CaptureException(ex);
                            ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "Validation Page", "WebViewElement_Navigating");
                        }
                    }
                    else
                    {
                        _token = ApiConnection.BearerToken;
                    }
                }
                // The retry loop runs off the UI thread because it blocks with Thread.Sleep
                // between attempts.
                Helper.LogExceptions(Task.Run(async () =>
                {
                    CallScriptAtStart();
                }));
            }
        }

        private void DisplayDataFromJavascript(string data)
        {
            // Messages that arrive while an earlier one is still being handled are dropped, not
            // queued; the flag is cleared only after HandleWebViewInput returns on the main
            // thread.
            if (!scriptStarted)
            {
                scriptStarted = true;
                Device.InvokeOnMainThreadAsync(() =>
                {
                    vm.HandleWebViewInput(data);
                    scriptStarted = false;
                });
            }
        }

        private async void CallScriptAtStart()
        {
            try
            {
                int wait = 2000;
                // Backoff: the wait grows by 1.2 each pass (2000, 2400, 2880 … 8598 ms). When it
                // reaches 10317 the loop ends, so there are at most nine attempts over about 41.6
                // seconds.
                while (!_tokenreceived)
                {
                    Thread.Sleep(wait);
                    if (!_tokenSent)
                    {
                        if (string.IsNullOrEmpty(_token))
                        {
                            await ApiConnection.Init(AppResourcesLib.JsonFile);
                            _token = await ApiConnection.GetTokenAsync(DormeLia.BLL_Track.Login.AppUser.Username, DormeLia.BLL_Track.Login.AppUser.Password);
                            if (!string.IsNullOrEmpty(_token))
                            {
                                ApiConnection.BearerToken = _token;
                                ApiConnection.TokenExpiryDate = DateTime.Now.AddSeconds(ApiConnection.CookielifetimeSeconds);
                            }
                            else
                            {
                                // If the fetch returns an empty token, the loop falls back to
                                // whatever ApiConnection already holds.
                                _token = ApiConnection.BearerToken;
                            }
                        }
                        // The script call is queued on the main thread and not awaited here; its
                        // result shows up through _tokenreceived on a later pass.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await CallScript();
                        });
                    }
                    wait = (int)(wait * 1.2);
                    if (wait > 10000)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "Validation Page", "CallScriptAtStart");
            }
        }

        private async Task CallScript()
        {
            if (_tokenreceived)
            {
                return;
            }
            // The token is inserted inside a single-quoted JavaScript string literal.
            var result = await webViewElement.EvaluateJavaScriptAsync($"getJwtToken('{_token}')");
            if(result != null)
            {
                // Only the exact string "true" marks the token as accepted; null or any other
                // result leaves the loop retrying.
                if(result == "true")
                {
                    _tokenreceived = true;
                }
            }
        }

    }
}
