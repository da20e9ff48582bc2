/*
 * Backs the login screen, binding the username, the password, prefilled from a stored AppUser, and
 * two image file names. OnLoginClicked rejects empty input and shows a spinner while DoLogin calls
 * Login.CheckLoginAsync and refreshes the tracking service's location values. It then shows an
 * alert for a no-internet or rejected login and otherwise hands off to
 * NavigationHelper.AppNavigation. DoLogin does not throw; exceptions are reported and returned as
 * TokenFalse.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using DormeLia.BLL_Track;
using static DormeLia.BLL_Track.Login;
using DormeLia.Common;
using DormeLia.DependancyInterfaces;
using DormeLia.Resx;
using DormeLia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DormeLia.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// The setters for these fields raise PropertyChanged on every assignment.
        /// </summary>
        private string _username;
        private string _password;
        private string _logo;
        private string _picture;

        public string Username
        {
            set
            {
                _username = value;
                OnPropertyChanged(nameof(Username));
            }

            get => _username;
        }

        public string Password
        {
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
            }

            get => _password;
        }

        public string Logo
        {
            set
            {
                _logo = value;
                OnPropertyChanged(nameof(Logo));
            }

            get => _logo;
        }


        public string Picture
        {
            set
            {
                _picture = value;
                OnPropertyChanged(nameof(Picture));
            }

            get => _picture;
        }

        public Xamarin.Forms.Command SubmitCommand { get; protected set; }

        public Xamarin.Forms.Command TapCommand { get; protected set; }

        public LoginViewModel()
        {
            Picture = "GARSATORMainPic.jpg";
            Logo = "JalvibexLogo.png";
            SubmitCommand = new Command(OnLoginClicked);
            TapCommand = new Command(OnInfoTapped);

            if (string.IsNullOrEmpty(Username) && string.IsNullOrEmpty(Password))
            {
                // A stored user's name and password prefill the form; with no user, both stay
                // null.
                if (AppUser != null)
                {
                    Username = AppUser.Username;
                    Password = AppUser.Password;
                }
            }
        }

        public async void OnLoginClicked(object obj)
        {
            // Either field being empty shows the login-failed alert and stops before any network
            // call.
            if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
            {
                await Application.Current.MainPage.DisplayAlert(
                    AppResources.StringMsgLoginFalseTitle,
                    AppResources.StringMsgLoginFalseBody,
                    "Ok").ConfigureAwait(true);
                return;
            }

            // Only an initial value; both the try path and the catch path overwrite it.
            var state = LoginState.TokenFalse;

            var spinnerShown = false;
            try
            {
                await PopupNavigation.Instance.PushAsync(new LoadingSpinner());
                spinnerShown = true;
                state = await DoLogin().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // Reached when pushing the spinner throws, since DoLogin handles its own
                // exceptions; the login then runs without the spinner.
                Sentry.SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), Common.Model.AppMessagetype.Error, nameof(Login), nameof(Login.CheckLoginAsync));
                state = await DoLogin().ConfigureAwait(true);
            }
            finally
            {
                // The spinner, if shown, is closed before any alert so the alert is not covered.
                if (spinnerShown)
                    await PopupNavigation.Instance.PopAsync(false);
            }


            // Only NoneInternet and TokenFalse show alerts; every other state counts as a
            // successful login and navigates on.
            switch (state)
            {
                case LoginState.NoneInternet:
                    await Application.Current.MainPage.DisplayAlert(
                        AppResources.StringMsgNoConnectionTitle,
                        AppResources.StringMsgNoConnectionBody,
                        "Ok").ConfigureAwait(true);
                    break;
                case LoginState.TokenFalse:
                    await Application.Current.MainPage.DisplayAlert(
                        AppResources.StringMsgLoginFalseTitle,
                        AppResources.StringMsgLoginFalseBody,
                        "Ok").ConfigureAwait(true);
                    break;
                default:
                    {
                        // Steps ordered before Registration are moved to Login, and later steps
                        // are kept as they are.
                        if (AppUser.ProjectState < ProjectStep.Registration)
                        {
                            AppUser.ProjectState = ProjectStep.Login;
                        }

                        NavigationHelper.AppNavigation();
                        break;
                    }
            }
        }

        /// <summary>
        /// Executes the login tast asynchron
        /// </summary>
        /// <returns>Login result status</returns>
        public async Task<LoginState> DoLogin()
        {
            try
            {
                // The true argument differs from the one in the finish-participation page's call,
                // and the result also carries location parameters.
                var result = await Login.CheckLoginAsync(Username, Password, true);
                // Location values from the login result go to the platform tracking service before
                // the state is returned. If this throws, the returned state becomes TokenFalse.
                DependencyService.Get<ITrackingService>().RefreshLocationValues(result.LocationParameters);
                return result.Login;
            }
            catch (Exception ex)
            {
                Sentry.SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(
                    ErrorHandler.CreateErrorString(ex),
                    Common.Model.AppMessagetype.Error,
                    nameof(Login),
                    nameof(DoLogin));
                return LoginState.TokenFalse;
            }
        }

        /// <summary>
        /// Pushes the login help page onto the main page's stack.
        /// </summary>
        public async void OnInfoTapped(object obj)
        {
            await Application.Current.MainPage.Navigation.PushAsync(new LoginInfoPage());
        }
    }
}
