/*
 * Shows the name and year of birth from Login.AppUser for confirmation, with a yes/no choice that
 * starts on yes. SubmitCommand runs OnNextClicked. On yes, it records the verification and hands
 * navigation to NavigationHelper. On no, it records the refusal, refreshes the login with one
 * retry behind a spinner, and pushes the failed page.
 */
using System;
using System.Threading.Tasks;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.Common.Model;
using DormeLia.Resx;
using DormeLia.Views;
using Rg.Plugins.Popup.Services;
using Sentry;
using Xamarin.Forms;

namespace DormeLia.ViewModels
{
    public class VerificationViewModel : BaseViewModel
    {
        private string _name;
        private int _year;
        private string _textPart1;
        private string _textPart2;
        private bool _yes;
        private bool _no;

        /// <summary>
        /// Requires Login.AppUser to be set, because Name and Year are read from it without a null
        /// check.
        /// </summary>
        public VerificationViewModel()
        {
            Name = Login.AppUser.Name;
            Year = Login.AppUser.YearOfBirth;
            TextPart1 = AppResources.TextVerificationPart1;
            SubmitCommand = new Command(OnNextClicked);
            // Yes starts selected, so submitting without a change takes the yes path.
            Yes = true;
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }

        public int Year
        {
            get => _year;
            set
            {
                _year = value;
                OnPropertyChanged();
            }
        }

        public string TextPart1
        {
            get => _textPart1;
            set
            {
                _textPart1 = value;
                OnPropertyChanged();
            }
        }

        public string TextPart2
        {
            get => _textPart2;
            set
            {
                _textPart2 = value;
                OnPropertyChanged();
            }
        }

        public bool Yes
        {
            get => _yes;
            set
            {
                _yes = value;
                OnPropertyChanged();
            }
        }

        public bool No
        {
            get => _no;
            set
            {
                _no = value;
                OnPropertyChanged();
            }
        }

        public Command SubmitCommand { protected set; get; }


        public async void OnNextClicked(object obj)
        {
            // Yes is checked first and wins if both flags are true, and when neither is set the
            // click does nothing.
            if (Yes)
            {
                Login.AppUser.Verification = true;
                NavigationHelper.AppNavigation();
            }
            else if (No)
            {
                Login.AppUser.Verification = false;
                var spinnerShown = false;
                try
                {
                    await PopupNavigation.Instance.PushAsync(new LoadingSpinner(), true);
                    spinnerShown = true;
                    // Retries once when the result's enum value is at or below Failed. The outcome
                    // only affects the stored login state, not which page follows.
                    if (await DoLogin().ConfigureAwait(true) <= LoginState.Failed)
                        await DoLogin().ConfigureAwait(true);
                }
                catch (Exception exception)
                {
                    SentrySdk.CaptureException(exception);
                    ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(exception), AppMessagetype.Error,
                        nameof(VerificationViewModel), "OnReloadClick");
                    await DoLogin().ConfigureAwait(true);
                }
                finally
                {
                    // The spinner, if shown, is removed and the failed page is pushed regardless
                    // of the login result.
                    if (spinnerShown)
                        await PopupNavigation.Instance.PopAsync(false);
                    // Pushes onto the existing stack instead of replacing MainPage, so back
                    // navigation returns to this page.
                    await Application.Current.MainPage.Navigation.PushAsync(new VerificationFailedPage());
                }
            }
        }


        /// <summary>
        /// Uses the same login wrapper as ValidationViewModel: it takes the credentials from
        /// Login.AppUser, logs any exception and maps it to LoginState.Unknown.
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
                    nameof(MainViewModel), nameof(DoLogin));
                return LoginState.Unknown;
            }
        }
    }
}
