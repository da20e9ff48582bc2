/*
 * Handles string messages from a web view during validation, either pushing an information page
 * onto the current stack or finishing the flow. The finishing messages update the shared
 * Login.AppUser, show a loading spinner popup, refresh the login through DoLogin with one retry,
 * and then replace the application's main page. DoLogin wraps Login.CheckLoginAsync so that a
 * failed call comes back as a LoginState instead of an exception. Url is set once by the
 * constructor and is exposed for binding.
 */
using System;
using System.Threading.Tasks;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.Common.Model;
using DormeLia.Resx;
using DormeLia.Views;
using Plugin.DeviceInfo;
using Rg.Plugins.Popup.Services;
using Sentry;
using Xamarin.Forms;

namespace DormeLia.ViewModels
{


    public class ValidationViewModel : BaseViewModel
    {
        private string _url;

        public ValidationViewModel(string url) { Url = url; }

        /// <summary>
        /// Raises a change notification on every assignment, including an unchanged value, so
        /// bindings to Url are refreshed.
        /// </summary>
        public string Url { get => _url; set { _url = value; OnPropertyChanged(); } }

        /// <summary>
        /// Matches the exact, case-sensitive message text, and any other string, including null,
        /// falls through with no effect. Because the method is async void, callers cannot await it,
        /// and the navigation work continues after it returns.
        /// </summary>
        public async void HandleWebViewInput(string data)
        {
            switch (data)
            {                            
                // The support, privacy and faq messages push onto the current main page's stack,
                // so back navigation still reaches the validation page.
                case "support":
                    await Application.Current.MainPage.Navigation.PushAsync(new SupportPage());
                    break;
                case "privacy":
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new DataProtectionPage(false));
                    }
                    break;
                case "error":
                    {
                        // Assigning MainPage discards the current navigation stack, so the error
                        // page becomes the new root.
                        Application.Current.MainPage = new NavigationPage(new ErrorPage());
                    }
                    break;
                case "done":
                    {
                        // The user is marked Launched before the reference-day evaluation and the
                        // login refresh that follow.
                        Login.AppUser.ProjectState = ProjectStep.Launched;
                        HandleReferenceDay.EvaluateStateAndReferenceDay();

                        var spinnerShown = false;
                        try
                        {
                            // The finally block pops the spinner only once it is shown; a login
                            // that did not reach the server is tried once more.
                            await PopupNavigation.Instance.PushAsync(new LoadingSpinner(), true);
                            spinnerShown = true;
                            // The retry depends on LoginState ordering: a result whose enum value
                            // is at or below Failed triggers exactly one more call, and the second
                            // result is not checked.
                            if (await DoLogin().ConfigureAwait(true) <= LoginState.Failed)
                                await DoLogin().ConfigureAwait(true);
                        }
                        catch (Exception exception)
                        {
                            // DoLogin catches its own exceptions, so this catch is reached mainly
                            // when the spinner cannot be shown, and the login is then still
                            // attempted once without a spinner.
                            SentrySdk.CaptureException(exception);
                            ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(exception), AppMessagetype.Error, "ValidationViewModel", "OnReloadClick");
                            await DoLogin().ConfigureAwait(true);
                        }
                        finally
                        {
                            if (spinnerShown)
                                await PopupNavigation.Instance.PopAsync(false);
                            // Reached after success, failed login and caught exception alike, so
                            // the main page replaces the whole stack in each case.
                            Application.Current.MainPage = new NavigationPage(new MainPage()) { BarBackground = Brush.White };
                        }
                    }
                    break;
                case "newDate":
                    {
                        // The return value of SetNewReferenceDay is discarded here, while
                        // newDateErr assigns it to Login.AppUser.
                        HandleReferenceDay.SetNewReferenceDay(Login.AppUser, true);
                        var spinnerShown = false;
                        try
                        {
                            await PopupNavigation.Instance.PushAsync(new LoadingSpinner(), true);
                            spinnerShown = true;
                            if (await DoLogin().ConfigureAwait(true) <= LoginState.Failed)
                                await DoLogin().ConfigureAwait(true);
                        }
                        catch (Exception exception)
                        {
                            SentrySdk.CaptureException(exception);
                            ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(exception), AppMessagetype.Error, "VerificationViewModel", "OnReloadClick");
                            await DoLogin().ConfigureAwait(true);
                        }
                        finally
                        {
                            if (spinnerShown)
                                await PopupNavigation.Instance.PopAsync(false);
                            // Read after the login refresh: any value other than NoChange opens
                            // NewReferenceDay tagged Validation, and NoChange goes to the main
                            // page.
                            if (Login.AppUser.ReferenceDayChangeShow != ReferenceDayChange.NoChange)
                            {
                                Application.Current.MainPage = new NavigationPage(new NewReferenceDay(CallNewReferenceDay.Validation));    
                            }
                            else
                            {
                                Application.Current.MainPage = new NavigationPage(new MainPage()) { BarBackground = Brush.White };    
                            }
                        }
                    }
                    break;
                case "newDateErr":
                    {
                        // Follows the same flow as newDate, except that the returned user replaces
                        // Login.AppUser and the follow-up page is tagged ValidationError.
                        Login.AppUser = HandleReferenceDay.SetNewReferenceDay(Login.AppUser, true);
                        
                        Console.WriteLine(Login.AppUser.ReferenceDayChangeShow);
                        Console.WriteLine(Login.AppUser.ProjectState);
                        
                        var spinnerShown = false;
                        try
                        {
                            await PopupNavigation.Instance.PushAsync(new LoadingSpinner(), true);
                            spinnerShown = true;
                            if (await DoLogin().ConfigureAwait(true) <= LoginState.Failed)
                                await DoLogin().ConfigureAwait(true);
                        }
                        catch (Exception exception)
                        {
                            SentrySdk.CaptureException(exception);
                            ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(exception), AppMessagetype.Error, "VerificationViewModel", "OnReloadClick");
                            await DoLogin().ConfigureAwait(true);
                        }
                        finally
                        {
                            Console.WriteLine(Login.AppUser.ReferenceDayChangeShow);
                            Console.WriteLine(Login.AppUser.ProjectState);

                            if (spinnerShown)
                                await PopupNavigation.Instance.PopAsync(false);
                            
                            if (Login.AppUser.ReferenceDayChangeShow != ReferenceDayChange.NoChange)
                            {
                                Application.Current.MainPage = new NavigationPage(new NewReferenceDay(CallNewReferenceDay.ValidationError));    
                            }
                            else
                            {
                                Application.Current.MainPage = new NavigationPage(new MainPage()) { BarBackground = Brush.White };    
                            }
                        }
                    }
                    break;
                case "faq":
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new FAQPage()); 
                    }
                    break;
            }
        }


        /// <summary>
        /// Runs one login check with the credentials of Login.AppUser, passing null for both if
        /// AppUser is null. Any exception is sent to Sentry, written through ErrorHandler and
        /// returned as LoginState.Unknown, so callers only compare states.
        /// </summary>
        public async Task<LoginState> DoLogin()
        {
            try
            {
                return (await Login.CheckLoginAsync(Login.AppUser?.Username, Login.AppUser?.Password, false)).Login;
            }
            catch (Exception exception)
            {
                SentrySdk.CaptureException(exception);

                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(exception), AppMessagetype.Error,
                    nameof(ValidationViewModel), nameof(DoLogin));
                return LoginState.Unknown;
            }
        }
    }
}
