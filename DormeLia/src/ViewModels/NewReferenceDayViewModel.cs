/*
 * Prepares the texts of the new-reference-day screen, choosing title, text, date line and button
 * text from the call type and the user's ReferenceDayChangeShow flag. The constructor then clears
 * that flag and saves the user in the background. The next button always returns to a fresh
 * MainPage root.
 */
using DormeLia.BLL_Track;
using static DormeLia.BLL_Track.Login;
using DormeLia.Resx;
using DormeLia.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DormeLia.ViewModels
{
    public class NewReferenceDayViewModel : BaseViewModel
    {
        public NewReferenceDayViewModel(CallNewReferenceDay callType)
        {
            SubmitCommand = new Command(OnNextClicked);

            // Validation and ValidationError calls differ from a menu call only in that
            // ValidationError selects the error text; the ZeroLeft output is the same for all call
            // types.
            if (callType == CallNewReferenceDay.Validation || callType == CallNewReferenceDay.ValidationError)
            {
                // When the flag is ZeroLeft the date line is hidden, and NewReferenceDay holds a
                // fixed resource text instead of a date.
                if(AppUser.ReferenceDayChangeShow == Common.ReferenceDayChange.ZeroLeft)
                {
                    Title = AppResources.NoReferenceDayLeftTitle;
                    Text = AppResources.NoReferenceDayLeftText;
                    NewReferenceDay = AppResources.NoReferenceDayText;
                    ShowReferenceDay = false;
                    ButtonText = AppResources.StringNextUninstall;
                }
                else
                {
                    Title = AppResources.NewReferenceDayTitle;

                    if (callType == CallNewReferenceDay.ValidationError)
                    {
                        Text = AppResources.NewReferenceDayErrorText;
                    }
                    else
                    {
                        Text = AppResources.NewReferenceDayText;
                    }

                    // Shows the current reference day as day.month.year; with no reference day
                    // set, the bound text is null.
                    NewReferenceDay = AppUser.CurrentReferenceDay.HasValue ? AppUser.CurrentReferenceDay.Value.ToString("dd.MM.yyyy") : null;
                    ShowReferenceDay = true;
                    ButtonText = AppResources.StringNext;
                }
            }
            else //Call done by next menu button press
            {
                if (AppUser.ReferenceDayChangeShow == Common.ReferenceDayChange.ZeroLeft)
                {
                    Title = AppResources.NoReferenceDayLeftTitle;
                    Text = AppResources.NoReferenceDayLeftText;
                    NewReferenceDay = AppResources.NoReferenceDayText;
                    ShowReferenceDay = false;
                    ButtonText = AppResources.StringNextUninstall;
                }
                else
                {
                    Title = AppResources.NewReferenceDayTitle;
                    Text = AppResources.NewReferenceDayText;
                    NewReferenceDay = AppUser.CurrentReferenceDay.HasValue ? AppUser.CurrentReferenceDay.Value.ToString("dd.MM.yyyy") : null;
                    ShowReferenceDay = true;
                    ButtonText = AppResources.StringNext;
                }
            }

            // The flag is reset on the shared AppUser right after it is read, so a later instance
            // sees None unless something sets it again. The user record is saved on a pool thread
            // without waiting, and Helper.LogExceptions receives the task.
            AppUser.ReferenceDayChangeShow = Common.ReferenceDayChange.None;
            Helper.LogExceptions(Task.Run(async () => {
                await DbHandler.AddUpdateUser(AppUser);
            }));
        }

        #region Properties

        string _text;
        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        string _newReferenceDay;
        public string NewReferenceDay
        {
            get => _newReferenceDay;
            set
            {
                _newReferenceDay = value;
                OnPropertyChanged(nameof(NewReferenceDay));
            }
        }

        bool _showReferenceDay;
        public bool ShowReferenceDay
        {
            get => _showReferenceDay;
            set
            {
                _showReferenceDay = value;
                OnPropertyChanged(nameof(ShowReferenceDay));
            }
        }

        string _buttonText;
        public string ButtonText
        {
            get => _buttonText;
            set
            {
                _buttonText = value;
                OnPropertyChanged(nameof(ButtonText));
            }
        }
        #endregion

        #region Commands

        public Command SubmitCommand { get; protected set; }
        /// <summary>
        /// Ignores its argument and replaces the root with a new MainPage inside a white-barred
        /// NavigationPage, which discards this page. A new MainViewModel is then built from the
        /// current AppUser.
        /// </summary>
        public void OnNextClicked(object obj)
        {
            Application.Current.MainPage = new NavigationPage(new MainPage()) { BarBackground = Brush.White };
        }

        #endregion

        public Command TappedCommand => new Command<String>(x => { OnTapped(x); });

        /// <summary>
        /// Only tap id 11 (support) is handled here; other ids do nothing.
        /// </summary>
        protected async void OnTapped(string tapId)
        {
            NetworkAccess network = Connectivity.NetworkAccess;

            if (tapId == "11")
            {
                //Support
                await Application.Current.MainPage.Navigation.PushAsync(new SupportPage());
            }
        }
    }
}
