/*
 * Drives the home screen of a multi-step study flow. It reads the shared static AppUser record and
 * turns its ProjectStep and reference day into box texts, box visibilities and five timeline
 * items, and it routes taps to other pages. The constructor and OnAppearing run the same sequence:
 * HandleText, then HandleState, then the permission check, then the Finished and admin overrides.
 * Each later step overwrites values the earlier ones set, so that order matters.
 * SetTimelineItemParameter styles each TimelineItem in place according to a private TimelineType,
 * and OnAppearing also starts a background login check.
 */
using DormeLia.BLL_Track;
using static DormeLia.BLL_Track.Login;
using DormeLia.Common;
using DormeLia.Resx;
using DormeLia.Services;
using DormeLia.ViewModels.Root;
using DormeLia.Views;
using Plugin.DeviceInfo;
using Sentry;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DormeLia.ViewModels
{
    /// <summary>
    /// All state comes from the static AppUser; the view model keeps only derived display values
    /// and the five timeline item objects it creates.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Builds the initial screen state. Unlike OnAppearing, it writes a raised ProjectState
        /// back into AppUser and sets the header picture, and it starts no login check.
        /// </summary>
        public MainViewModel()
        {
            // Any state ordered below PeriodStarted is lifted to it, so the screen never shows an
            // earlier step. The change is made on the shared AppUser object and is not saved here.
            if (AppUser.ProjectState < ProjectStep.PeriodStarted)
            {
                AppUser.ProjectState = ProjectStep.PeriodStarted;
            }

            // The state and reference day are read once and passed down, so every helper in this
            // pass works from the same values.
            ProjectStep currentProjectState = AppUser.ProjectState;
            Picture = "GARSATORMainPic.jpg";
            // CurrentReferenceDay is nullable, and reading Value throws InvalidOperationException
            // when it has none, so a reference day must be set before this view model is built.
            DateTime referenceDay = AppUser.CurrentReferenceDay.Value;
            // HandleText must come first because it creates the five timeline items on the first
            // pass. HandleState then styles them through SetTimelineItemParameter, which
            // dereferences each item and would throw on null.
            HandleText(referenceDay, currentProjectState);
            HandleState(currentProjectState);

            // Runs after HandleState because HandleState hides the permission box and styles the
            // tracking item as Past, and HandlePermissionIssue then overrides both. Only states up
            // to ReferenceDay are checked, so later steps never show a permission warning.
            if (currentProjectState <= ProjectStep.ReferenceDay && !NavigationHelper.AllPermissionsGranted())
            {
                HandlePermissionIssue();
            }

            // In the Finished state the timeline and the finish-participation entry are hidden; in
            // every other state they are shown and the end-box info is hidden.
            if (currentProjectState == ProjectStep.Finished)
            {
                ShowTimeline = false;
                ShowFinishParticipation = false;

                // This overwrites the EndBoxText that HandleText has just set, so it must stay
                // after the HandleText call. A user who finished participation gets the second
                // text without its second paragraph or the info box; otherwise both are shown.
                if (AppUser.FinishParticipation)
                {
                    ShowEndBoxInfo = false;
                    EndBoxText = AppResources.EndBoxText2;
                    EndBoxTextSecondParagraphVisible = false;
                }
                else
                {
                    EndBoxTextSecondParagraphVisible = true;
                    ShowEndBoxInfo = true;
                }
            }
            else
            {
                ShowTimeline = true;
                ShowFinishParticipation = true;
                ShowEndBoxInfo = false;
            }

            // Admin visibility is derived again on each pass from the login state, so it is
            // cleared if the login is no longer Admin.
            if (AppUser.Login == LoginState.Admin)
            {
                ShowAdministration = true;
            }
            else
            {
                ShowAdministration = false;
            }
        }

        /// <summary>
        /// Called when the page appears. Repeats the constructor's refresh so that state changes
        /// made on other pages show here, but it neither raises ProjectState nor sets the picture.
        /// </summary>
        public void OnAppearing()
        {
            ProjectStep currentProjectState = AppUser.ProjectState;
            DateTime referenceDay = AppUser.CurrentReferenceDay.Value;
            HandleText(referenceDay, currentProjectState);
            HandleState(currentProjectState);

            if (currentProjectState <= ProjectStep.ReferenceDay && !NavigationHelper.AllPermissionsGranted())
            {
                HandlePermissionIssue();
            }

            if (currentProjectState == ProjectStep.Finished)
            {
                ShowTimeline = false;
                ShowFinishParticipation = false;

                if (AppUser.FinishParticipation)
                {
                    ShowEndBoxInfo = false;
                    EndBoxText = AppResources.EndBoxText2;
                    EndBoxTextSecondParagraphVisible = false;
                }
                else
                {
                    EndBoxTextSecondParagraphVisible = true;
                    ShowEndBoxInfo = true;
                }
            }
            else
            {
                ShowTimeline = true;
                ShowFinishParticipation = true;
                ShowEndBoxInfo = false;
            }

            if (AppUser.Login == LoginState.Admin)
            {
                ShowAdministration = true;
            }
            else
            {
                ShowAdministration = false;
            }

            // The login check runs on a pool thread and is not awaited, so appearing is not
            // delayed, and Helper.LogExceptions receives the task. Its result does not feed back
            // into this pass, which has already finished.
            Helper.LogExceptions(Task.Run(async () => await BLL_Track.Login.CheckLoginAsync(BLL_Track.Login.AppUser?.Username, BLL_Track.Login.AppUser?.Password, false)));
        }

        /// <summary>
        /// The view passes the tap id as the command parameter; OnTapped lists the ids that are
        /// handled.
        /// </summary>
        public Command TappedCommand => new Command<String>(x => { OnTapped(x); });
        /// <summary>
        /// Opens the end-box info link through OnJalvibexInfoClicked; the command parameter is
        /// ignored.
        /// </summary>
        public Command InfoJalvibexCommand => new Command(x => { OnJalvibexInfoClicked(); });

        #region Text

        string _picture;
        public string Picture
        {
            get => _picture;
            set
            {
                _picture = value; OnPropertyChanged(nameof(Picture));
            }
        }

        /// <summary>
        /// Every bound property below stores the value and raises PropertyChanged on each set, even
        /// when the value is unchanged. HandleText fills the texts.
        /// </summary>
        string _surveyOpenBoxText;
        public string SurveyOpenBoxText
        {
            get => _surveyOpenBoxText;
            set
            {
                _surveyOpenBoxText = value;
                OnPropertyChanged(nameof(SurveyOpenBoxText));
            }
        }

        string _surveyClosedBoxText;
        public string SurveyClosedBoxText
        {
            get => _surveyClosedBoxText;
            set
            {
                _surveyClosedBoxText = value;
                OnPropertyChanged(nameof(SurveyClosedBoxText));
            }
        }

        string _referenceDayBoxText;
        public string ReferenceDayBoxText
        {
            get => _referenceDayBoxText;
            set
            {
                _referenceDayBoxText = value;
                OnPropertyChanged(nameof(ReferenceDayBoxText));
            }
        }

        string _validationBoxText;
        public string ValidationBoxText
        {
            get => _validationBoxText;
            set
            {
                _validationBoxText = value;
                OnPropertyChanged(nameof(ValidationBoxText));
            }
        }

        string _endBoxText;
        public string EndBoxText
        {
            get => _endBoxText;
            set
            {
                _endBoxText = value;
                OnPropertyChanged(nameof(EndBoxText));
            }
        }

        /// <summary>
        /// Set only in the Finished branch of the constructor and OnAppearing. Outside that state
        /// it keeps whatever value it last had, which is false on a new instance.
        /// </summary>
        bool _endBoxTextSecondParagraphVisible;
        public bool EndBoxTextSecondParagraphVisible
        {
            get => _endBoxTextSecondParagraphVisible;
            set
            {
                _endBoxTextSecondParagraphVisible = value;
                OnPropertyChanged(nameof(EndBoxTextSecondParagraphVisible));
            }
        }

        #endregion

        #region Timeline

        /// <summary>
        /// Created by HandleText on the first pass and then reused. Colors, icon and text are
        /// changed on the existing object, so those updates do not raise PropertyChanged for this
        /// property; only replacing the item does.
        /// </summary>
        TimelineItem _trackingTimeline;
        public TimelineItem TrackingTimeline
        {
            get => _trackingTimeline;
            set
            {
                _trackingTimeline = value;
                OnPropertyChanged(nameof(TrackingTimeline));
            }
        }

        TimelineItem _openSurveyTimeline;
        public TimelineItem OpenSurveyTimeline
        {
            get => _openSurveyTimeline;
            set
            {
                _openSurveyTimeline = value;
                OnPropertyChanged(nameof(OpenSurveyTimeline));
            }
        }

        TimelineItem _referenceDayTimeline;

        public TimelineItem ReferenceDayTimeline
        {
            get => _referenceDayTimeline;
            set
            {
                _referenceDayTimeline = value;
                OnPropertyChanged(nameof(ReferenceDayTimeline));
            }
        }

        TimelineItem _validationTimeline;
        public TimelineItem ValidationTimeline
        {
            get => _validationTimeline;
            set
            {
                _validationTimeline = value;
                OnPropertyChanged(nameof(ValidationTimeline));
            }
        }

        TimelineItem _endTimeline;
        public TimelineItem EndTimeline
        {
            get => _endTimeline;
            set
            {
                _endTimeline = value;
                OnPropertyChanged(nameof(EndTimeline));
            }
        }

        /// <summary>
        /// Hex color strings used only by SetTimelineItemParameter. The blue styles Past and
        /// Current steps, the two future colors style Future steps and lines, and the warning color
        /// is used for the Error icon.
        /// </summary>
        readonly string _blueTimelineColor = "#6092BB";
        readonly string _defaultTextColor = "#494966";
        readonly string _futureColor = "#9493A4";
        readonly string _futureColor2 = "#D8D8DE";
        readonly string _warningColor = "#E30613";

        #endregion

        #region Box Visibilities

        /// <summary>
        /// HandleState sets exactly one of the five step boxes (open survey, closed questionnaire,
        /// reference day, validation, end) to true for each state it handles.
        /// </summary>
        bool _showOpenSurveyBox;
        public bool ShowOpenSurveyBox
        {
            get => _showOpenSurveyBox;
            set
            {
                _showOpenSurveyBox = value;
                OnPropertyChanged(nameof(ShowOpenSurveyBox));
            }
        }

        bool _showQuestionnaireClosedBox;
        public bool ShowQuestionnaireClosedBox
        {
            get => _showQuestionnaireClosedBox;
            set
            {
                _showQuestionnaireClosedBox = value;
                OnPropertyChanged(nameof(ShowQuestionnaireClosedBox));
            }
        }

        bool _showReferenceDayBox;
        public bool ShowReferenceDayBox
        {
            get => _showReferenceDayBox;
            set
            {

                _showReferenceDayBox = value;
                OnPropertyChanged(nameof(ShowReferenceDayBox));
            }
        }

        bool _showValidationBox;
        public bool ShowValidationBox
        {
            get => _showValidationBox;
            set
            {
                _showValidationBox = value;
                OnPropertyChanged(nameof(ShowValidationBox));
            }
        }

        bool _showEndBox;
        public bool ShowEndBox
        {
            get => _showEndBox;
            set
            {
                _showEndBox = value;
                OnPropertyChanged(nameof(ShowEndBox));
            }
        }

        /// <summary>
        /// Shown only in the Finished state, when the user has not finished participation.
        /// </summary>
        bool _showEndBoxInfo;
        public bool ShowEndBoxInfo
        {
            get => _showEndBoxInfo;
            set
            {
                _showEndBoxInfo = value;
                OnPropertyChanged(nameof(ShowEndBoxInfo));
            }
        }

        /// <summary>
        /// Reset to false at the start of HandleState and set to true only by
        /// HandlePermissionIssue.
        /// </summary>
        bool _showPermissionBox;
        public bool ShowPermissionBox
        {
            get => _showPermissionBox;
            set
            {
                _showPermissionBox = value;
                OnPropertyChanged(nameof(ShowPermissionBox));
            }
        }

        bool _showTimeline;
        public bool ShowTimeline
        {
            get => _showTimeline;
            set
            {
                _showTimeline = value;
                OnPropertyChanged(nameof(ShowTimeline));
            }
        }

        bool _showFinishParticipation;
        public bool ShowFinishParticipation
        {
            get => _showFinishParticipation;
            set
            {
                _showFinishParticipation = value;
                OnPropertyChanged(nameof(ShowFinishParticipation));
            }
        }

        bool _showAdministration;
        public bool ShowAdministration
        {
            get => _showAdministration;
            set
            {
                _showAdministration = value;
                OnPropertyChanged(nameof(ShowAdministration));
            }
        }

        /// <summary>
        /// Info1 is shown in TrackingUploaded, PeriodStarted and SurveyClosed, Info2 only in
        /// ReferenceDay, and neither in later states.
        /// </summary>
        bool _showReferenceDayInfo1;
        public bool ShowReferenceDayInfo1 
        {
            get { return _showReferenceDayInfo1; } 
            set
            {
                _showReferenceDayInfo1 = value;
                OnPropertyChanged(nameof(ShowReferenceDayInfo1));
            }
        }

        bool _showReferenceDayInfo2;
        public bool ShowReferenceDayInfo2 
        {
            get { return _showReferenceDayInfo2; } 
            set
            {
                _showReferenceDayInfo2 = value;
                OnPropertyChanged(nameof(ShowReferenceDayInfo2));
            }
        }
        #endregion

        /// <summary>
        /// Maps a ProjectStep to box visibilities and timeline styling. Each handled state marks
        /// the steps before it Past, its own step Current and the rest Future. For example,
        /// SurveyClosed makes tracking and open survey Past, the reference-day item Current, and
        /// validation and end Future.
        /// </summary>
        void HandleState(ProjectStep projectStep)
        {
            // Cleared first so that a permission box from an earlier pass disappears once
            // permissions are granted; the caller sets it again when needed.
            ShowPermissionBox = false;

            // There is no default branch, so a state not listed here leaves the boxes and timeline
            // styling from the previous pass untouched, apart from the permission box cleared
            // above.
            switch (projectStep)
            {
                // TrackingUploaded and PeriodStarted produce identical output: the open-survey box
                // is shown and the survey step is Current.
                case ProjectStep.TrackingUploaded:
                    ShowOpenSurveyBox = true;
                    ShowQuestionnaireClosedBox = false;
                    ShowReferenceDayBox = false;
                    ShowValidationBox = false;
                    ShowEndBox = false;

                    ShowReferenceDayInfo1 = true;
                    ShowReferenceDayInfo2 = false;

                    SetTimelineItemParameter(TrackingTimeline, TimelineType.Past);
                    SetTimelineItemParameter(OpenSurveyTimeline, TimelineType.Current);
                    SetTimelineItemParameter(ReferenceDayTimeline, TimelineType.Future);
                    SetTimelineItemParameter(ValidationTimeline, TimelineType.Future);
                    SetTimelineItemParameter(EndTimeline, TimelineType.Future);

                    break;
                case ProjectStep.PeriodStarted:
                    ShowOpenSurveyBox = true;
                    ShowQuestionnaireClosedBox = false;
                    ShowReferenceDayBox = false;
                    ShowValidationBox = false;
                    ShowEndBox = false;

                    ShowReferenceDayInfo1 = true;
                    ShowReferenceDayInfo2 = false;

                    SetTimelineItemParameter(TrackingTimeline, TimelineType.Past);
                    SetTimelineItemParameter(OpenSurveyTimeline, TimelineType.Current);
                    SetTimelineItemParameter(ReferenceDayTimeline, TimelineType.Future);
                    SetTimelineItemParameter(ValidationTimeline, TimelineType.Future);
                    SetTimelineItemParameter(EndTimeline, TimelineType.Future);

                    break;
                // SurveyClosed and ReferenceDay both make the reference-day item Current; they
                // differ in which box and which info line is shown.
                case ProjectStep.SurveyClosed:
                    ShowOpenSurveyBox = false;
                    ShowQuestionnaireClosedBox = true;
                    ShowReferenceDayBox = false;
                    ShowValidationBox = false;
                    ShowEndBox = false;

                    ShowReferenceDayInfo1 = true;
                    ShowReferenceDayInfo2 = false;

                    SetTimelineItemParameter(TrackingTimeline, TimelineType.Past);
                    SetTimelineItemParameter(OpenSurveyTimeline, TimelineType.Past);
                    SetTimelineItemParameter(ReferenceDayTimeline, TimelineType.Current);
                    SetTimelineItemParameter(ValidationTimeline, TimelineType.Future);
                    SetTimelineItemParameter(EndTimeline, TimelineType.Future);
                    break;
                case ProjectStep.ReferenceDay:
                    ShowOpenSurveyBox = false;
                    ShowQuestionnaireClosedBox = false;
                    ShowReferenceDayBox = true;
                    ShowValidationBox = false;
                    ShowEndBox = false;

                    ShowReferenceDayInfo1 = false;
                    ShowReferenceDayInfo2 = true;

                    SetTimelineItemParameter(TrackingTimeline, TimelineType.Past);
                    SetTimelineItemParameter(OpenSurveyTimeline, TimelineType.Past);
                    SetTimelineItemParameter(ReferenceDayTimeline, TimelineType.Current);
                    SetTimelineItemParameter(ValidationTimeline, TimelineType.Future);
                    SetTimelineItemParameter(EndTimeline, TimelineType.Future);
                    break;
                // After the reference day the validation step becomes Current and neither
                // reference-day info line is shown.
                case ProjectStep.AfterReferenceDay:
                    ShowOpenSurveyBox = false;
                    ShowQuestionnaireClosedBox = false;
                    ShowReferenceDayBox = false;
                    ShowValidationBox = true;
                    ShowEndBox = false;

                    ShowReferenceDayInfo1 = false;
                    ShowReferenceDayInfo2 = false;

                    SetTimelineItemParameter(TrackingTimeline, TimelineType.Past);
                    SetTimelineItemParameter(OpenSurveyTimeline, TimelineType.Past);
                    SetTimelineItemParameter(ReferenceDayTimeline, TimelineType.Past);
                    SetTimelineItemParameter(ValidationTimeline, TimelineType.Current);
                    SetTimelineItemParameter(EndTimeline, TimelineType.Future);
                    break;
                // Finished marks every earlier step Past and the end step Current.
                case ProjectStep.Finished:
                    ShowOpenSurveyBox = false;
                    ShowQuestionnaireClosedBox = false;
                    ShowReferenceDayBox = false;
                    ShowValidationBox = false;
                    ShowEndBox = true;

                    ShowReferenceDayInfo1 = false;
                    ShowReferenceDayInfo2 = false;

                    SetTimelineItemParameter(TrackingTimeline, TimelineType.Past);
                    SetTimelineItemParameter(OpenSurveyTimeline, TimelineType.Past);
                    SetTimelineItemParameter(ReferenceDayTimeline, TimelineType.Past);
                    SetTimelineItemParameter(ValidationTimeline, TimelineType.Past);
                    SetTimelineItemParameter(EndTimeline, TimelineType.Current);
                    break;
            }
        }

        /// <summary>
        /// Fills the box texts and creates or refreshes the timeline items. Dates are formatted
        /// with the current culture, so "d" yields that culture's short date pattern.
        /// </summary>
        void HandleText(DateTime referenceDay, ProjectStep projectStep)
        {
            // Box dates are offsets from the reference day D: the open-survey box shows D minus
            // one day, the closed box D itself, the reference-day box D plus one and the
            // validation box D plus three. The date fills the {0} placeholder of each resource
            // string.
            SurveyOpenBoxText = string.Format(AppResources.SurveyOpenBoxText, referenceDay.AddDays(-1).ToString("d"));
            // This custom format gives the weekday name followed by day, month and four-digit year
            // separated by dots, whatever the culture's date pattern; only the weekday name
            // follows the current culture.
            SurveyClosedBoxText = string.Format(AppResources.SurveyClosedBoxText, referenceDay.ToString("dddd dd.MM.yyyy"));
            ReferenceDayBoxText = string.Format(AppResources.ReferencDayBoxText, referenceDay.AddDays(1).ToString("d"));
            ValidationBoxText = string.Format(AppResources.ValidationBoxText, referenceDay.AddDays(3).ToString("d"));

            // Each item is created only while its property is null, that is on the first pass of a
            // new instance; later passes change fields of the existing object.
            if (TrackingTimeline == null)
            {
                TrackingTimeline = new TimelineItem()
                {
                    Title = AppResources.TimelineInstallationTitle,
                    Text = AppResources.TimelineInstallationText
                };
            }
            else
            {
                // A permission error text from an earlier call goes; HandlePermissionIssue sets it
                // again while a permission is still missing.
                TrackingTimeline.Text = AppResources.TimelineInstallationText;
            }

            if (OpenSurveyTimeline == null)
            {
                OpenSurveyTimeline = new TimelineItem()
                {
                    Title = AppResources.TimelineSurveyTitle,
                    Text = string.Format(AppResources.TimelineSurveyText, referenceDay.AddDays(-1).ToString("d"))
                };
            }
            else
            {
                // Text is reassigned on existing items so that a changed reference day is picked
                // up on OnAppearing. Only this item, the tracking item and the reference-day title
                // are refreshed; the other items keep the text they were created with.
                OpenSurveyTimeline.Text = string.Format(AppResources.TimelineSurveyText, referenceDay.AddDays(-1).ToString("d"));
            }

            if (ReferenceDayTimeline == null)
            {
                ReferenceDayTimeline = new TimelineItem()
                {
                    Title = AppResources.TimelineReferenceDayTitle,
                    Text = AppResources.TimelineReferenceDayText
                };
            }

            // The title is chosen by state on every pass. States ordered after PeriodStarted get
            // the second title with the reference date, and the others get the plain title. The
            // item is guaranteed to exist here by the block above.
            if (projectStep > ProjectStep.PeriodStarted)
            {
                ReferenceDayTimeline.Title = string.Format(AppResources.TimelineReferenceDayTitle2, referenceDay.ToString("d"));
            }
            else
            {
                ReferenceDayTimeline.Title = AppResources.TimelineReferenceDayTitle;
            }

            // The validation and end items are only created, never refreshed, so their titles and
            // texts stay as first set.
            if (ValidationTimeline == null)
            {
                ValidationTimeline = new TimelineItem()
                {
                    Title = AppResources.TimelineValidationTitle,
                    Text = AppResources.TimelineValidationText
                };
            }

            if (EndTimeline == null)
            {
                EndTimeline = new TimelineItem()
                {
                    Title = AppResources.TimelineEndTitle,
                    Text = AppResources.TimelineEndText
                };
            }

            // Reset to the default end text on every pass; the Finished branch in the caller may
            // replace it afterwards.
            EndBoxText = AppResources.EndBoxText;
        }

        /// <summary>
        /// Shows the permission box and styles the tracking item as an error. Callers run it after
        /// HandleText and HandleState, since both would otherwise overwrite its text or styling.
        /// </summary>
        void HandlePermissionIssue()
        { 
            ShowPermissionBox = true;
            SetTimelineItemParameter(TrackingTimeline, TimelineType.Error);
            // HandleText restores the installation text on the next call once permissions are
            // granted.
            TrackingTimeline.Text = AppResources.TimelinePermissionText;
        }

        /// <summary>
        /// Applies title, text, icon and line colors for one step. There is no default branch, so
        /// an unlisted type leaves the item unchanged, and a null item throws
        /// NullReferenceException.
        /// </summary>
        void SetTimelineItemParameter(TimelineItem timelineItem, TimelineType type)
        {
            switch (type)
            {
                // Past: default text colors with the blue icon and the blue line.
                case TimelineType.Past:
                    {
                        timelineItem.TitleColor = _defaultTextColor;
                        timelineItem.TextColor = _defaultTextColor;
                        timelineItem.Item = "\uF058";
                        timelineItem.ItemColor = _blueTimelineColor;
                        timelineItem.LineColor = _blueTimelineColor;
                        break;
                    }

                // Current: blue title and icon, default text color, and a line in the second
                // future color.
                case TimelineType.Current:
                    {
                        timelineItem.TitleColor = _blueTimelineColor;
                        timelineItem.TextColor = _defaultTextColor;
                        timelineItem.Item = "\uF192";
                        timelineItem.ItemColor = _blueTimelineColor;
                        timelineItem.LineColor = _futureColor2;
                        break;
                    }

                // Future: title and text in the future color, icon and line in the second future
                // color.
                case TimelineType.Future:
                    {
                        timelineItem.TitleColor = _futureColor;
                        timelineItem.TextColor = _futureColor;
                        timelineItem.Item = "\uF1CE";
                        timelineItem.ItemColor = _futureColor2;
                        timelineItem.LineColor = _futureColor2;
                        break;
                    }
                // Error is used only by HandlePermissionIssue. It keeps the default text colors
                // and blue line of a Past step but gives the icon the warning color.
                case TimelineType.Error:
                    {
                        timelineItem.TitleColor = _defaultTextColor;
                        timelineItem.TextColor = _defaultTextColor;
                        timelineItem.Item = "\uF057";
                        timelineItem.ItemColor = _warningColor;
                        timelineItem.LineColor = _blueTimelineColor;
                        break;
                    }
            }
        }

        /// <summary>
        /// Routes a tap id from TappedCommand. Pages are either pushed onto the current navigation
        /// stack or installed as a new root NavigationPage, which replaces the stack holding this
        /// page. Ids not listed here do nothing.
        /// </summary>
        protected async void OnTapped(string tapId)
        {
            // Connectivity is read once up front, and only NetworkAccess.Internet and
            // ConstrainedInternet count as online in the checks below.
            NetworkAccess network = Connectivity.NetworkAccess;

            switch (tapId)
            {
                // The questionnaire needs both a questionnaire URL and an online connection;
                // otherwise the error page is pushed.
                case "1":
                    {
                        //Questionnaire

                        if (string.IsNullOrEmpty(AppUser.QuestionnaireUrl) || (network != NetworkAccess.Internet && network != NetworkAccess.ConstrainedInternet))
                        {
                            await Application.Current.MainPage.Navigation.PushAsync(new ErrorPage());
                        }
                        else
                        {
                            // Replacing MainPage rather than pushing leaves no back navigation
                            // from the questionnaire to this screen.
                            Application.Current.MainPage = new NavigationPage(new QuestionnairePage(AppUser.QuestionnaireUrl));
                        }

                        break;
                    }
                case "2":
                    {
                        //Validationbogen

                        if (network != NetworkAccess.Internet && network != NetworkAccess.ConstrainedInternet)
                        {
                            await Application.Current.MainPage.Navigation.PushAsync(new ErrorPage());
                        }
                        else
                        {
                            string validationUrlString = null;
                            // The URL is looked up by its resource key name and the two-letter UI
                            // language, for example "de" for a German UI. Task.Run moves the async
                            // lookup off the calling thread, and Result waits for it.
                            Task<string> t = Task.Run(async () => await AppStringHelper.GetTextStringAsync(nameof(AppResources.ValidationUrl), CultureInfo.CurrentUICulture.TwoLetterISOLanguageName));
                            // A null or empty lookup result falls back to the compiled
                            // ValidationUrl resource.
                            if (t.Result != null && !string.IsNullOrEmpty(t.Result))
                            {
                                validationUrlString = t.Result;
                            }
                            else
                            {
                                validationUrlString = AppResources.ValidationUrl;
                            }

                            // The literal "{0}" is replaced with the username through
                            // String.Replace, not string.Format, so other braces in the URL are
                            // left alone.
                            validationUrlString = validationUrlString.Replace("{0}", AppUser.Username);

                            await Application.Current.MainPage.Navigation.PushAsync(new ValidationPage(validationUrlString));
                        }
                        break;
                    }

                case "11":
                    {
                        //Support
                        await Application.Current.MainPage.Navigation.PushAsync(new SupportPage());

                        break;
                    }

                // FAQ and finish participation use the same gate as the questionnaire: a
                // questionnaire URL must be set and the device must be online.
                case "12":
                    {
                        //FAQ

                        if (!string.IsNullOrEmpty(AppUser.QuestionnaireUrl) && (network == NetworkAccess.Internet || network == NetworkAccess.ConstrainedInternet))
                        {
                            await Application.Current.MainPage.Navigation.PushAsync(new FAQPage());
                        }
                        else
                        {
                            await Application.Current.MainPage.Navigation.PushAsync(new ErrorPage());
                        }
                        break;
                    }
                case "13":
                    {
                        //Data

                        await Application.Current.MainPage.Navigation.PushAsync(new DataProtectionPage(false));

                        break;
                    }

                case "14":
                    {
                        //FinishParticipation

                        if (!string.IsNullOrEmpty(AppUser.QuestionnaireUrl) && (network == NetworkAccess.Internet || network == NetworkAccess.ConstrainedInternet))
                        {
                            await Application.Current.MainPage.Navigation.PushAsync(new FinishParticipation());
                        }
                        else
                        {
                            await Application.Current.MainPage.Navigation.PushAsync(new ErrorPage());
                        }
                        break;
                    }
                case "15":
                    {
                        //Admin

                        await Application.Current.MainPage.Navigation.PushAsync(new AdminSettingsPage());

                        break;
                    }
                // Installs the permission page as a new root and tells it whether only precise
                // location is missing.
                case "21":
                    {
                        //Permissions

                        Application.Current.MainPage = new NavigationPage(new PermissionPage(NavigationHelper.OnlyPreciseLocationMissing));

                        break;
                    }
            }
        }

        /// <summary>
        /// Opens the end-box info link in the browser. The link is looked up per UI language, as
        /// the validation URL is, and falls back to the compiled resource. Any exception from the
        /// lookup or from opening is caught and reported to Sentry and ErrorHandler, so it does not
        /// escape this async void method.
        /// </summary>
        protected async void OnJalvibexInfoClicked()
        {
            try
            {
                string url = null;
                string t = await AppStringHelper.GetTextStringAsync(nameof(AppResources.EndBoxInfoTextUrl), CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
                if (t != null && !string.IsNullOrEmpty(t))
                {
                    url = t;
                }
                else
                {
                    url = AppResources.EndBoxInfoTextUrl;
                }

                await Browser.OpenAsync(url);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), Common.Model.AppMessagetype.Error, nameof(MainViewModel), nameof(OnJalvibexInfoClicked));
            }
        }

        /// <summary>
        /// Styling categories for SetTimelineItemParameter. Past, Current and Future come from
        /// HandleState, and Error only from HandlePermissionIssue.
        /// </summary>
        enum TimelineType
        {
            Past,
            Current,
            Future,
            Error
        }
    }
}
