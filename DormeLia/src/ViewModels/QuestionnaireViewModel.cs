/*
 * Backs a questionnaire screen: Url and Progress raise change notifications for a bound view, and
 * HandleWebViewInput acts on each string passed to it. "C31" sets the user to Participate and
 * re-evaluates the reference day. "C37" and "C38" mark participation finished and store that code
 * as the finish text. Any other string that parses as a number updates Progress. Each code branch
 * shows a spinner, logs in through DoLogin (retrying once on failure), closes the spinner and
 * replaces MainPage. DoLogin wraps Login.CheckLoginAsync with the stored credentials and turns any
 * exception into RequestFailed.
 */
using Sentry;
using Xamarin.Forms;
using DormeLia.Views;
using System.Threading.Tasks;
using DormeLia.BLL_Track;
using System;
using DormeLia.Common;
using DormeLia.Helpers;
using DormeLia.Common.Model;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;

namespace DormeLia.ViewModels
{
    /// <summary>
    /// QuestionnaireViewModel
    /// </summary>
    public class QuestionnaireViewModel : BaseViewModel
    {
        private string _url;
        /// <summary>
        /// Url
        /// </summary>
        public string Url
        {
            get { return _url; }
            set
            {
                _url = value; OnPropertyChanged("Url");
            }
        }

        /// <summary>
        /// Holds a fraction, since HandleWebViewInput divides the incoming percentage by 100;
        /// nothing clamps it.
        /// </summary>
        private double _progress;
        /// <summary>
        /// Progress
        /// </summary>
        public double Progress
        {
            get { return _progress; }
            set { _progress = value;OnPropertyChanged("Progress"); }
        }

        public QuestionnaireViewModel(string url)
        {
            this.Url = url;
            // Starts at zero until the first numeric input arrives.
            this.Progress = 0;
        }

        /// <summary>
        /// HandleWebViewInput
        /// </summary>
        public async void HandleWebViewInput(string data)
        {
            if (data == "C31")
            {
                // The state is changed in memory before the login calls, and before the
                // reference-day evaluation that reads it.
                Login.AppUser.ProjectState = ProjectStep.Participate;
                HandleReferenceDay.EvaluateStateAndReferenceDay();
                // Records whether PushAsync succeeded, so the finally block pops only a spinner
                // this branch pushed.
                var spinnerShown = false;
                try
                {
                    // DoLogin catches its own exceptions, so this catch mainly covers a failing
                    // PushAsync. Login is then tried once more without the spinner, as it is after
                    // a login that did not reach the server.
                    try
                    {
                        await PopupNavigation.Instance.PushAsync(new LoadingSpinner(), true);
                        spinnerShown = true;
                        // Any result that compares at or below LoginState.Failed counts as a
                        // failed attempt and triggers one retry; the retry's result is not
                        // checked.
                        if (await this.DoLogin().ConfigureAwait(true) <= LoginState.Failed)
                            await this.DoLogin().ConfigureAwait(true);
                    }
                    catch (Exception ex)
                    {
                        SentrySdk.CaptureException(ex);
                        ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.log, "QuestionnairViewModel", "OnReloadClick");
                        await this.DoLogin().ConfigureAwait(true);
                    }
                }
                finally
                {
                    // Runs whatever the login result is, so the screen always switches; the
                    // spinner is closed only if it was shown.
                    if (spinnerShown)
                        await PopupNavigation.Instance.PopAsync(false);
                    // Any value other than None sends the user to NewReferenceDay before the main
                    // page; otherwise the user goes straight to MainPage.
                    if (Login.AppUser.ReferenceDayChangeShow != ReferenceDayChange.None)
                        Application.Current.MainPage = new NavigationPage(new NewReferenceDay(CallNewReferenceDay.App))
                        { BarBackground = Brush.White };
                    else
                        Application.Current.MainPage = new NavigationPage(new MainPage()) { BarBackground = Brush.White };
                }
            }
            else if (data == "C37")
            {
                // The code string itself is stored as the finish text, which is the only thing
                // that differs from the C38 branch.
                Login.AppUser.FinishParticipation = true;
                Login.AppUser.FinishParticipationText = "C37";
                Login.AppUser.ProjectState = ProjectStep.Finish;
                var spinnerShown = false;
                try
                {
                    try
                    {
                        await PopupNavigation.Instance.PushAsync(new LoadingSpinner(), true);
                        spinnerShown = true;
                        if (await this.DoLogin().ConfigureAwait(true) <= LoginState.Failed)
                            await this.DoLogin().ConfigureAwait(true);
                    }
                    catch (Exception ex)
                    {
                        SentrySdk.CaptureException(ex);
                        ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.log, "QuestionnaireViewModel", "OnReloadClick");
                        await this.DoLogin().ConfigureAwait(true);
                    }
                }
                finally
                {
                    if (spinnerShown)
                        await PopupNavigation.Instance.PopAsync(false);
                    // Unlike C31, this branch never checks the reference day and always lands on
                    // MainPage.
                    Application.Current.MainPage = new NavigationPage(new MainPage()) { BarBackground = Brush.White };
                }
            }
            else if (data == "C38")
            {
                Login.AppUser.FinishParticipation = true;
                Login.AppUser.FinishParticipationText = "C38";
                Login.AppUser.ProjectState = ProjectStep.Finish;
                var spinnerShown = false;
                try
                {
                    try
                    {
                        await PopupNavigation.Instance.PushAsync(new LoadingSpinner(), true);
                        spinnerShown = true;
                        if (await this.DoLogin().ConfigureAwait(true) <= LoginState.Failed)
                            await this.DoLogin().ConfigureAwait(true);
                    }
                    catch (Exception ex)
                    {
                        SentrySdk.CaptureException(ex);
                        ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.log, "QuestionnaireViewModel", "OnReloadClick");
                        await this.DoLogin().ConfigureAwait(true);
                    }
                }
                finally
                {
                    if (spinnerShown)
                        await PopupNavigation.Instance.PopAsync(false);
                    Application.Current.MainPage = new NavigationPage(new MainPage()) { BarBackground = Brush.White };
                }
            }
            else
            {
                // TryParse overwrites this even on failure, and Progress is only assigned on
                // success, so unparsable input leaves Progress as it was.
                double percentage = -1;
                if (double.TryParse(data, out percentage))
                {
                    // For example "75" gives 0.75 and "150" gives 1.5. Parsing uses the current
                    // culture, so the decimal separator follows the device locale.
                    Progress = percentage / 100;
                }
            }
        }

        /// <summary>
        /// DoLogin
        /// </summary>
        public async Task<LoginState> DoLogin()
        {
            try
            {
                // If AppUser is null, null username and password are passed on rather than
                // throwing here.
                return (await Login.CheckLoginAsync(Login.AppUser?.Username, Login.AppUser?.Password, false)).Login;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.log, "FinishParticipationReasonViewModel", "DoLogin");
                // Callers never see an exception from this method, only a LoginState.
                return LoginState.RequestFailed;
            }
        }
    }
}
