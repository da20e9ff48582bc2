/*
 * Ends the user's participation from the reason page. OnNextClicked marks the user as finished
 * with the typed reason and the Finish step, shows a loading spinner and runs a login with the
 * stored credentials. It then removes the spinner and resets the main page to a fresh navigation
 * page. DoLogin reports any exception from the login call to Sentry and the error handler and
 * returns TokenFalse, so callers get a state rather than an exception.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using DormeLia.BLL_Track;
using static DormeLia.BLL_Track.Login;
using DormeLia.Common;
using DormeLia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DormeLia.ViewModels
{
    public class FinishParticipationReasonViewModel : BaseViewModel
    {
        private string _reason;



        public FinishParticipationReasonViewModel()
        {
            SubmitCommand = new Command(OnNextClicked);
        }


        public string Reason
        {
            set
            {
                _reason = value;
                OnPropertyChanged(nameof(Reason));
            }

            get => _reason;
        }

        public Xamarin.Forms.Command SubmitCommand { get; protected set; }


        public async void OnNextClicked(object obj)
        {
            // These assignments change only the in-memory user, and they happen before the login
            // below.
            AppUser.FinishParticipation = true;
            AppUser.FinishParticipationText = Reason;
            AppUser.ProjectState = ProjectStep.Finish;

            // Records whether the popup was pushed, so finally pops only a spinner this method
            // added.
            var spinnerShown = false;
            try
            {
                await PopupNavigation.Instance.PushAsync(new LoadingSpinner());
                spinnerShown = true;
                // A login that did not reach the server (no network, a failed request) is tried
                // once more, as after a failure below.
                if (await DoLogin().ConfigureAwait(true) <= LoginState.Failed)
                    await DoLogin().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // DoLogin handles its own exceptions, so this path is reached when pushing the
                // spinner throws. The login then runs once, without a spinner and without the
                // retry.
                Sentry.SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), Common.Model.AppMessagetype.Error, nameof(FinishParticipationReasonViewModel), nameof(OnNextClicked));
                await DoLogin().ConfigureAwait(true);
            }
            finally
            {
                // The spinner, if shown, is closed and the app returns to the main page, whatever
                // the login result.
                if (spinnerShown)
                    await PopupNavigation.Instance.PopAsync(false);
                Application.Current.MainPage = new NavigationPage(new MainPage())
                                                   {
                                                       BarBackground = Brush.White
                                                   };
            }
        }



        public async Task<LoginState> DoLogin()
        {
            try
            {
                // Uses the stored username and password, and a missing user passes nulls. The
                // false argument differs from the one in the login screen's call.
                var result = await Login.CheckLoginAsync(AppUser?.Username, AppUser?.Password, false);

                return result.Login;
            }
            catch (Exception ex)
            {
                Sentry.SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(
                    ErrorHandler.CreateErrorString(ex),
                    Common.Model.AppMessagetype.Error,
                    nameof(FinishParticipationReasonViewModel),
                    nameof(DoLogin));
                 // Any failure is reported to the caller as TokenFalse.
                 return LoginState.TokenFalse;
            }
        }
    }
}
