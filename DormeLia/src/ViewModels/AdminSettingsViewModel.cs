/*
 * Lets an administrator pick a project step and a reference date, save them to the local user and
 * the server, open a validation web page, or copy the current bearer token to the clipboard. The
 * constructor reads the current step, reference day and token from AppUser and ApiConnection. It
 * also widens the date bounds so the stored date always lies between MinDate and MaxDate. Saving
 * rewrites the user's three reference days, clears any finished-participation state, sends a reset
 * request, re-evaluates state and then pops this page. The date and token setters notify on every
 * assignment, while Step notifies only when its value changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DormeLia.BLL_APIServices;
using DormeLia.BLL_Track;
using static DormeLia.BLL_Track.Login;
using DormeLia.Common;
using DormeLia.Common.Model;
using DormeLia.Common.Models;
using DormeLia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DormeLia.ViewModels
{
    public class AdminSettingsViewModel : BaseViewModel
    {
        private ProjectStep _step;
        private DateTime _minDate;
        private DateTime _selectedDate;
        private DateTime _maxDate;
        private string _token;


        /// <summary>
        /// Names of all ProjectStep members, ordered by their underlying values.
        /// </summary>
        public string[] Steps { get; } = Enum.GetNames(typeof(ProjectStep));

      


        public AdminSettingsViewModel()
        {
            Step = AppUser.ProjectState;
            // With no stored reference day, the selection starts at the current date and time.
            SelectedDate = AppUser.CurrentReferenceDay ?? DateTime.Now;
            // The minimum is 30 days back, lowered to the selected date when that is older; a
            // stored day 40 days ago becomes the minimum itself.
            MinDate = DateTime.Now.AddDays(-30);
            if (SelectedDate < MinDate)
                MinDate = SelectedDate;
            // The maximum is 7 days ahead. A selected date beyond that raises it to the selected
            // date plus 7, so a date 10 days ahead gives a maximum 17 days ahead.
            MaxDate = DateTime.Now.AddDays(7);
            if (SelectedDate > MaxDate)
                MaxDate = SelectedDate.AddDays(7);

            // The token is read once, at construction, and the clipboard command copies this
            // value.
            Token = ApiConnection.BearerToken;
        }

        public ProjectStep Step
        {
            set => SetProperty(ref _step, value);
            get => _step;
        }

        public DateTime MinDate
        {
            set
            {
                _minDate = value;
                OnPropertyChanged(nameof(MinDate));
            }

            get => _minDate;
        }

        public DateTime SelectedDate
        {
            set
            {
                _selectedDate = value;
                OnPropertyChanged(nameof(SelectedDate));
            }

            get => _selectedDate;
        }

        public DateTime MaxDate
        {
            set
            {
                _maxDate = value;
                OnPropertyChanged(nameof(MaxDate));
            }

            get => _maxDate;
        }

        public string Token
        {
            set
            {
                _token = value;
                OnPropertyChanged(nameof(Token));
            }

            get => _token;
        }

        /// <summary>
        /// Each read builds a new Command, and its parameter is ignored; the same holds for the two
        /// commands below.
        /// </summary>
        public Command SaveCommand
        {
            get
            {
                return new Command((x) =>
                {
                    OnSave();
                });
            }
        }

        public Command ValidationCommand
        {
            get
            {
                return new Command((x) =>
                {
                   OnValidation();
                });
            }
        }

        public Command ClipboardCommand
        {
            get
            {
                return new Command((x) =>
                {
                    OnClipboard();
                });
            }
        }

        protected async void OnSave()
        {

            // The chosen day is stored on the user before any await.
            AppUser.CurrentReferenceDay = SelectedDate;

            // Builds three reference days a week apart with ids 1 to 3 and the time removed: for a
            // chosen day D they are D, D+7 and D+14.
            var reference = new List<DormeLia.Common.Model.ReferenceDate>();
            reference.Add(
                new ReferenceDate() { ReferenceId = 1, Date = SelectedDate.Date});
            reference.Add(
                new ReferenceDate() { ReferenceId = 2, Date = SelectedDate.AddDays(7).Date });
            reference.Add(
                new ReferenceDate() { ReferenceId = 3, Date = SelectedDate.AddDays(14).Date });

            // The list goes to the helper before it becomes AppUser.ReferenceDays.
            await ReferenceDayHelper.RefreshReferenceDaysAsyncTask(reference);
            AppUser.ReferenceDays = reference;
            AppUser.ProjectState = Step;
            // Saving reopens participation: the finish flag and the reason text are cleared.
            AppUser.FinishParticipation = false;
            AppUser.FinishParticipationText = string.Empty;

            // The server request carries the user's id and name, the selected date as picked (time
            // included) and the chosen step.
            await ApiDataHandler.ResetReferenceDayRequestAsync(new ResetReferenceDay()
                {Id = AppUser.Id, Username = AppUser.Username, ReferenceDay = SelectedDate, Step = Step});

            // Runs only after the local user and the server request have been updated.
            HandleReferenceDay.EvaluateStateAndReferenceDay();

            // Fall back
            await Application.Current.MainPage.Navigation.PopAsync();
        }


        protected async void OnValidation()
        {
            // Only the reference day is stored here; the step and the reference list are left as
            // they are.
            AppUser.CurrentReferenceDay = SelectedDate;

            string url = null;
            // The URL text is looked up by key in the two-letter UI language code. A null or empty
            // result falls back to the bundled resource.
            var returnStr = Task.Run(async () => await AppStringHelper.GetTextStringAsync("ValidationUrl", System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName));
            if (returnStr.Result == null || string.IsNullOrEmpty(returnStr.Result))
            {
                url = Resx.AppResources.ValidationUrl;
            }
            else
            {
                url = returnStr.Result;
            }

           
            // Every "{0}" in the URL is replaced with the username, so "…?u={0}" for user abc
            // gives "…?u=abc".
            url = url.Replace("{0}", AppUser.Username);

            await Application.Current.MainPage.Navigation.PushAsync(new ValidationPage(url));
        }

        protected async void OnClipboard()
        {
            // Copies the token captured in the constructor.
            await Xamarin.Essentials.Clipboard.SetTextAsync(Token);
        }
    }
}
