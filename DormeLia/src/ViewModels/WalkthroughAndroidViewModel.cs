/*
 * Runs the Android permission walkthrough as a view model. It holds bindable texts and images for
 * each page, and three commands that wrap the close and move-next callbacks passed to the
 * constructor. The caller sets Step and LastStep, then calls PermissionHandling. When moving
 * forward, that method first acts on the page being left (LastStep) through the IPermissionChecker
 * dependency service. It may rewind Step to hold the user on that page, and then it checks the
 * page now current (Step) to set its text and pick a WalkthroughMove. The change flags carry a
 * kept text across one rewind, and static members keep the optimizer choice and device tag across
 * instances.
 */
using System;
using System.Threading.Tasks;
using DormeLia.BLL_Track;
using static DormeLia.BLL_Track.Login;
using DormeLia.Common;
using DormeLia.DependancyInterfaces;
using DormeLia.Resx;
using Xamarin.Forms;
using Plugin.DeviceInfo;
using System.Windows.Input;
using Xamarin.Essentials;
using System.Diagnostics;


namespace DormeLia.ViewModels
{
    /// <summary>
    /// Class for handle the viewmodel of the walkthrough.
    /// </summary>
    public class WalkthroughAndroidViewModel : BaseViewModel
    {
        /// <summary>
        /// For screen Refresh.
        /// </summary>
        /// <value><c>true</c> if refresh screen; otherwise, <c>false</c>.</value>
        public bool RefreshScreen 
        {
            // Set to true by every PermissionHandling branch that returns moveSpecific; nothing in
            // this class sets it back to false.
            get;
            set;
        }

        /// <summary>
        /// Compared with LastStep at the start of PermissionHandling: Step &gt; LastStep means a
        /// forward move, so the page named by LastStep gets its request or settings action before
        /// Step is inspected. Enum order matters here, from Welcome (0) up to End (9).
        /// </summary>
        public CurrentStep Step
        {
            get;
            set;
        } 

        /// <summary>
        /// PermissionHandling rewinds set this to Step - 1 (enum arithmetic), so the next call
        /// again sees Step &gt; LastStep and the refreshed page is treated as newly entered.
        /// </summary>
        public CurrentStep LastStep
        {
            get;
            set;
        }

        /// <summary>
        /// Selected Samsung battery optimizer.
        /// </summary>
        static SamsungOptimizer samsungOptimizer;

        /// <summary>
        /// get state of location permission.
        /// </summary>
        /// <value>The location permission.</value>
        LocationStateAndroidDetail locationPermission = LocationStateAndroidDetail.NotSet;
       /// <summary>
       /// Boolean for control liocationText should be change or not
       /// </summary>
        bool changeLocationText = true;
        /// <summary>
        /// update text for location permission
        /// </summary>
        /// <value>The location permission.</value>
        public LocationStateAndroidDetail LocationPermission
        {

            get
            {
                return locationPermission;
            }

            set
            {
                // The field is stored before the flag check, so the getter returns the new state
                // even when changeLocationText is false and LocationText keeps its previous
                // wording.
                locationPermission = value;

                /// <summary>
                /// Change location text according to changeLocationTexrt's value because with screen referesh 
                ///permissions text is overwritten and but we want to save permissions text.
                ///</summary>
                if (changeLocationText)
                {
                    // Later assignments win in the NotSet case. On a device with major version 11,
                    // LocationText is first set to the generic text; the == 10 check fails and the
                    // >= 11 check replaces it. Each assignment raises a LocationText change, so
                    // bindings may see two updates.
                    switch (locationPermission)
                    {
                        //if we get above 11(android 11 API >=30), location access requiring Android 9 (API 28) or higher
                        //for details: https://developer.android.com/training/location/permissions#request-only-when-in-use
                        case LocationStateAndroidDetail.NotSet:
                            LocationText = AppResources.WalkthroughTextLocation;
                            if (DeviceInfo.Version.Major == 10)
                            {
                                LocationText = AppResources.WalkthroughTextLocationAndroid10;
                            }
                            if (DeviceInfo.Version.Major >= 11)
                            {
                                LocationText = AppResources.WalkthroughTextLocationAndroid11;
                            }
                            break;
                        // Denied gets the settings wording, because PermissionHandling answers
                        // Denied by opening the system settings rather than showing a request
                        // dialog.
                        case LocationStateAndroidDetail.Denied:
                            LocationText = AppResources.WalkthroughTextLocationSettings;
                            break;
                        case LocationStateAndroidDetail.SetForeground:
                            LocationText = AppResources.WalkthroughTextLocationSet;
                            break;
                        // SetBackground gets its own text; PermissionHandling responds to this
                        // state with RequestLocationPermissionAndroidBackground.
                        case LocationStateAndroidDetail.SetBackground:
                            LocationText = AppResources.LocationBackgroundSettingsText;
                            break;
                        // Any state outside the four named members gets the same version-dependent
                        // text as NotSet.
                        default:
                            LocationText = AppResources.WalkthroughTextLocation;
                            if (DeviceInfo.Version.Major == 10)
                            {
                                LocationText = AppResources.WalkthroughTextLocationAndroid10;
                            }
                            if (DeviceInfo.Version.Major >= 11)
                            {
                                LocationText = AppResources.WalkthroughTextLocationAndroid11;
                            }
                            break;

                    }
                }
            }
        }

        /// <summary>
        /// Stays the generic text, whatever the Android version, until LocationPermission is first
        /// assigned in PermissionHandling or Finish.
        /// </summary>
        string locationText = AppResources.WalkthroughTextLocation;
        /// <summary>
        /// Location text View
        /// </summary>
        /// <value>The location text.</value>
        public string LocationText
        {
            get
            {
                return locationText;
            }

            set
            {
                locationText = value;
                // Raises the change notification on every set, including an unchanged value, so
                // repeated PermissionHandling passes re-notify the bound view each time.
                this.OnPropertyChanged("LocationText");
            }
        }

        /// <summary>
        /// Replaced in the LocationGeneral branch of PermissionHandling, with the plain or "Set"
        /// variant depending on IsGeneralLocationSettingGranted.
        /// </summary>
        string generalLocationText =AppResources.WalkthroughTextLocationGeneral;
        /// <summary>
        /// General location text View.
        /// </summary>
        /// <value>The location general text.</value>
        public string GeneralLocationText
        {
            get
            {
                return generalLocationText;
            }

            set
            {
                generalLocationText = value;
                this.OnPropertyChanged("GeneralLocationText");
            }
        }

        /// <summary>
        /// Starts with the "set" wording; the Push branch switches it to the settings wording when
        /// PushState is not Set.
        /// </summary>
        string pushText = AppResources.WalkthroughTextPushSet;
        /// <summary>
        /// Push text View
        /// </summary>
        /// <value>The push text.</value>
        public string PushText
        {
            get
            {
                return pushText;
            }

            set
            {
                pushText = value;
                this.OnPropertyChanged("PushText");
            }
        }

        /// <summary>
        /// Assigned only in the Specific branch, with the battery-optimizer or one of the
        /// SamsungOptimizer-specific texts.
        /// </summary>
        string specificText = AppResources.WalkthroughTextSpecificGeneral;
        /// <summary>
        /// Specific text View
        /// </summary>
        /// <value>The location specific text.</value>
        public string SpecificText
        {
            get
            {
                return specificText;
            }

            set
            {
                specificText = value;
                this.OnPropertyChanged("SpecificText");
            }
        }

        /// <summary>
        /// Starts with the same general text as SpecificText and changes only when
        /// IsHuaweistartCallable returns true in the Specific2 branch.
        /// </summary>
        string specificText2 = AppResources.WalkthroughTextSpecificGeneral;
        /// <summary>
        /// Huawei text View
        /// </summary>
        /// <value>The location specific text2.</value>
        public string SpecificText2
        {
            get
            {
                return specificText2;
            }

            set
            {
                specificText2 = value;
                this.OnPropertyChanged("SpecificText2");
            }
        }

        /// <summary>
        /// Replaced only in the ServiceNotification branch, and only when ServiceMessage returns 27
        /// or 26.
        /// </summary>
        string foregroundText = AppResources.ForegroundServiceText;

        public string ForegroundText
        {
            get
            {
                return foregroundText;
            }
           
            set
            {
                foregroundText = value;
                this.OnPropertyChanged("ForegroundText");
            }
        }

        /// <summary>
        /// Boolean for control ActivityText to be change or not because with screen refresh permissions text is rewritted.
        /// </summary>
        bool changeactivityRecognitionText = true;

        /// <summary>
        /// Activity text view
        /// </summary>
        string activityRecognitionText = AppResources.WalkthroughTextActivityAndroid;

        /// <summary>
        /// Gets or sets the activity recognition text.
        /// </summary>
        /// <value>The activity recognition text.</value>
        public string ActivityRecognitionText
        {
            get
            {
                return activityRecognitionText;
            }

            set
            {
                activityRecognitionText = value;
                this.OnPropertyChanged("ActivityRecognitionText");
            }
        }


        /// <summary>
        /// Boolean for control BluetoothText to be change or not because with screen refresh permissions text is rewritted.
        /// </summary>
        bool changeBluetoothText = true;


        /// <summary>
        /// The constructor overwrites this at once, choosing the "12" wording when the Essentials
        /// major version is 12 or higher.
        /// </summary>
        string bluetoothText = AppResources.WalkthroughTextBluetooth;
        /// <summary>
        /// Bluetooth text View.
        /// </summary>
        /// <value>The bluetooth text.</value>
        public string BluetoothText
        {
            get
            {
                return bluetoothText;
            }

            set
            {
                bluetoothText = value;
                this.OnPropertyChanged("BluetoothText");
            }
        }

        /// <summary>
        /// Unlike most image properties below, this one has no version switch, so the setter's
        /// value is always what the getter returns.
        /// </summary>
        string _settingsImage = "settings.png";

        public string SettingsImage
        {
            get
            {
               return  _settingsImage;
            }
            set
            {
                _settingsImage = value;
                OnPropertyChanged("SettingsImage");
            }
        }

        /// <summary>
        /// The two fields start with the same file name. The setter writes only _navigationImage,
        /// so a new value shows only where the getter picks that field (major version 9 or higher).
        /// </summary>
        string _navigationImage = "navigation.png";
        string _navigationImage2 = "navigation.png";

        public string NavigationImage
        {
            get
            {
                // The version comes from Plugin.DeviceInfo's CrossDeviceInfo here, while the text
                // logic in this class uses Xamarin.Essentials DeviceInfo.Version.
                if(CrossDeviceInfo.Current.VersionNumber.Major >= 9)
                {
                    return _navigationImage;
                }
                else
                {
                    return _navigationImage2;
                }
            }
            set
            {
                _navigationImage = value;
                // The notification fires on every device. Below major version 9 the getter still
                // returns _navigationImage2, so the view rereads an unchanged value.
                OnPropertyChanged("NavigationImage");
            }
        }

        /// <summary>
        /// Same pattern as the navigation image: two equal defaults, and the getter picks between
        /// them by the major version.
        /// </summary>
        string _notificationImage = "notifications.png";
        string _notificationImage2 = "notifications.png";

        public string NotificationImage
        {
            get
            {
                if (CrossDeviceInfo.Current.VersionNumber.Major >= 9)
                {
                    return _notificationImage;
                }
                else
                {
                    return _notificationImage2;
                }
            }
            set
            {
                _notificationImage = value;
                OnPropertyChanged("NotificationImage");
            }
        }

        /// <summary>
        /// Same two-field pattern; the setter changes only the field used on major version 9 and
        /// above.
        /// </summary>
        string _motionImage = "motion.png";
        string _motionImage2 = "motion.png";

        public string MotionImage
        {
            get
            {
                if (CrossDeviceInfo.Current.VersionNumber.Major >= 9)
                {
                    return _motionImage;
                }
                else
                {
                    return _motionImage2;
                }
            }
            set
            {
                _motionImage = value;
                OnPropertyChanged("MotionImage");
            }
        }

        /// <summary>
        /// Same two-field pattern as the other versioned images.
        /// </summary>
        string _preferencesImage = "preferences.png";
        string _preferencesImage2 = "preferences.png";

        public string PreferencesImage
        {
            get
            {
                if (CrossDeviceInfo.Current.VersionNumber.Major >= 9)
                {
                    return _preferencesImage;
                }
                else
                {
                    return _preferencesImage2;
                }
            }
            set
            {
                _preferencesImage = value;
                OnPropertyChanged("PreferencesImage");
            }
        }

        /// <summary>
        /// Same two-field pattern as the other versioned images.
        /// </summary>
        string _bluetoothImage = "bluetooth.png";
        string _bluetoothImage2 = "bluetooth.png";

        public string BluetoothImage
        {
            get
            {
                if (CrossDeviceInfo.Current.VersionNumber.Major >= 9)
                {
                    return _bluetoothImage;
                }
                else
                {
                    return _bluetoothImage2;
                }
            }
            set
            {
                _bluetoothImage = value;
                OnPropertyChanged("BluetoothImage");
            }
        }


        /// <summary>
        /// No version switch; a single field backs the property.
        /// </summary>
        string _informationImage = "message.png";

        public string InformationImage
        {
            get
            {
                return _informationImage;
            }
            set
            {
                _informationImage = value;
                OnPropertyChanged("InformationImage");
            }
        }

        /// <summary>
        /// Same two-field pattern; below major version 9 the getter keeps returning
        /// _completedImage2 whatever the setter receives.
        /// </summary>
        string _completedImage = "completed.png";
        string _completedImage2 = "completed.png";

        public string CompletedImage
        {
            get
            {
                if (CrossDeviceInfo.Current.VersionNumber.Major >= 9)
                {
                    return _completedImage;
                }
                else
                {
                    return _completedImage2;
                }
            }
            set
            {
                _completedImage = value;
                OnPropertyChanged("CompletedImage");
            }
        }




        /// <summary>
        /// Instructions steps to go navigate for 
        /// </summary>
        public enum CurrentStep
        {
             /// Welcome Screen at first app open
            Welcome,
            /// Location Permission App Access
            LocationApp,
            /// Location Permission General Access
            LocationGeneral,
            /// Push Permission
            Push,
            ///Activity Permission
            ActivityRecognition,
            ///Specific Attempts for Samsung 
            Specific,
            /// Specific Attempts for Huawei.
            Specific2,
            /// Bluetooth handling
            Bluetooth,
            /// Service Outcome.
            ServiceNotification,
           /// End Screen at first app open
            End
        }

        /// <summary>
        /// If app calls from permissions
        /// </summary>
        /// <value><c>true</c> if call from permission; otherwise, <c>false</c>.</value>
        public bool CallFromPermission
        {
            get;
            set;
        }

        /// <summary>
        /// Created once in the constructor and exposed as ICommand; each command's CanExecute reads
        /// one of the guard flags below.
        /// </summary>
        readonly Command _closeCommand;
        readonly Command _moveNextCommand;
        /// <summary>
        /// Runs the same MoveNext as _moveNextCommand, and its CanExecute also reads MovingNext.
        /// The MovingNext setter raises ChangeCanExecute only on _moveNextCommand, so this command
        /// is not re-queried when the flag flips. The check inside MoveNext still blocks a second
        /// overlapping run.
        /// </summary>
        readonly Command _skipNextCommand;
        readonly Func<Task> _closeAction;
        readonly Func<Task> _moveNextAction;
        /// <summary>
        /// Each flag is true only while its callback is being awaited. Changing it through Closing
        /// or MovingNext lets the matching command refresh its enabled state.
        /// </summary>
        bool _closing, _movingNext;


        /// <summary>
        /// Initializes a new instance of the <see cref="WalkthroughAndroidViewModel"/> class.
        /// </summary>
        /// <param name="closeAction">Close action.</param>
        /// <param name="moveNextAction">Move next action.</param>
        public WalkthroughAndroidViewModel(Func<Task> closeAction, Func<Task> moveNextAction)
        {

            /// <summary>
            ///Get the general location settings state.
            /// </summary>
            DependencyService.Get<IPermissionChecker>().CheckGeneralLocationSettings();
            /// <summary>
            /// View close state change with command action.
            /// </summary>
            _closeAction = closeAction;

            /// <summary>
            /// View move next state change with command action.
            /// </summary>
            _moveNextAction = moveNextAction;

            // The async lambda is passed where Command expects a plain Action, so it runs as async
            // void: the command does not await it, and the guard flags keep a second tap from
            // starting another run.
            _closeCommand = new Command(
              async () => await Close(),
              () => !Closing);

            _moveNextCommand = new Command(
              async () => await MoveNext(),
              () => !MovingNext);

            _skipNextCommand = new Command(
              async () => await MoveNext(),
              () => !MovingNext);

            // When app redirect to Android settings for Bluetooth settings. The message is changed.
            if(DeviceInfo.Version.Major >= 12)
            {
                // On a device with major version 12, the Bluetooth page opens with the "12" text.
                // The Bluetooth branch of PermissionHandling later swaps in the plain text once
                // CheckBluetoothPermission returns true.
                BluetoothText = AppResources.WalkthroughTextBluetooth12;
            }
            else
            {
                BluetoothText = AppResources.WalkthroughTextBluetooth;
            }

        }
         
        /// <summary>
        /// Check location permission granted.
        /// </summary>
        /// <returns>The detailed location permission state.</returns>
        LocationStateAndroidDetail CheckPermissionGranted()
        {
            // The state is queried fresh from the dependency service on each call, not cached, so
            // every LocationPermission assignment from here reflects the current grant.
            return DependencyService.Get<IPermissionChecker>().IsLocationPermissionGrantedDetail;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="WalkthroughAndroidViewModel"/> is closing.
        /// </summary>
        /// <value><c>true</c> if closing; otherwise, <c>false</c>.</value>
        public bool Closing
        {
            get
            {
                return _closing;
            }
            set
            {
                // ChangeCanExecute is called only on a real change, so setting the same value
                // twice does not make bound controls requery.
                if (_closing != value)
                {
                    _closing = value;
                    _closeCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is moving next.
        /// </summary>
        /// <value><c>true</c> if moving next; otherwise, <c>false</c>.</value>
        public bool MovingNext
        {
            get
            {
                return _movingNext;
            }
            set
            {
                if (_movingNext != value)
                {
                    _movingNext = value;
                    _moveNextCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Gets the close command.
        /// </summary>
        /// <value>The close command.</value>
        public ICommand CloseCommand
        {
            get
            {
                return _closeCommand;
            }
        }

        /// <summary>
        /// Gets the move next command.
        /// </summary>
        /// <value>The move next command.</value>
        public ICommand MoveNextCommand
        {
            get
            {
                return _moveNextCommand;
            }
        }

        /// <summary>
        /// Gets the skip next command
        /// </summary>
        /// <value>The skip next command.</value>
        public ICommand SkipNextCommand
        {
            get
            {
                return _skipNextCommand;
            }
        }

        /// <summary>
        /// Close this instance.
        /// </summary>
        /// <returns>The close.</returns>
        async Task Close()
        {
            // Guards against overlapping runs if Close is entered again before _closeAction
            // completes, for example a second tap while the first await is pending.
            if (!Closing)
            {
                Closing = true;
                try
                {
                    await _closeAction();
                }
                finally
                {
                    // The finally block resets the flag even when _closeAction throws, so the
                    // command does not stay disabled; the exception still propagates into the
                    // command's async lambda.
                    Closing = false;
                }
            }
        }

        /// <summary>
        /// Moves the next.
        /// </summary>
        /// <returns>The next.</returns>
        async Task MoveNext()
        {
            // Same guard as Close. While _moveNextAction is pending, MoveNextCommand reports that
            // it cannot execute, and a re-entry here does nothing.
            if (!MovingNext)
            {
                MovingNext = true;
                try
                {
                    await _moveNextAction();
                }
                finally
                {
                    // The finally block clears the flag even if _moveNextAction throws, so the
                    // next-step command becomes usable again.
                    MovingNext = false;
                }
            }
        }

        /// <summary>
        /// Static, so the tag written in the Specific or Specific2 branch outlives this instance.
        /// The forward block for Specific2 compares it before calling OpenHuaweiStartCallable.
        /// </summary>
        static string Device { get; set; }

        /// <summary>
        /// Handling permission of each step.
        /// </summary>
        /// <returns>The handling.</returns>
        public async Task<WalkthroughMove> PermissionHandling()
        {
           /// If require a special action to move on for next step.
            if (Step > LastStep)
            {

                /// Location App Permission
                if (LastStep == CurrentStep.LocationApp)
                {
                    // The branches are checked in the order NotSet, SetBackground, Denied;
                    // SetForeground matches none and falls through. Example: Step =
                    // LocationGeneral (2), LastStep = LocationApp (1), state NotSet. The dialog is
                    // requested, Step goes back to LocationApp (1) and LastStep to Welcome (0).
                    // The next call finds no forward block for Welcome, reaches the LocationApp
                    // branch below, and returns moveNext once the state is SetForeground.
                    if (LocationPermission == LocationStateAndroidDetail.NotSet)
                    {
                        DependencyService.Get<IPermissionChecker>().RequestLocationPermission(true);
                        RefreshScreen = true;
                        Step = CurrentStep.LocationApp;
                        LastStep = Step - 1;
                        // Keeps the current LocationText through the next LocationPermission
                        // assignment, which the LocationApp branch below makes; that branch turns
                        // the flag back on right after.
                        changeLocationText = false;
                        return WalkthroughMove.moveSpecific;
                    }

                    if (LocationPermission == LocationStateAndroidDetail.SetBackground)
                    {
                        DependencyService.Get<IPermissionChecker>().RequestLocationPermissionAndroidBackground();
                        RefreshScreen = true;
                        Step = CurrentStep.LocationApp;
                        LastStep = Step - 1;
                        changeLocationText = false;
                        return WalkthroughMove.moveSpecific;
                    }

                    if (LocationPermission == LocationStateAndroidDetail.Denied)
                    {
                        DependencyService.Get<IPermissionChecker>().OpenSettings();
                        RefreshScreen = true;
                        Step = CurrentStep.LocationApp;
                        LastStep = Step - 1;
                        changeLocationText = false;
                        return WalkthroughMove.moveSpecific;
                    }
                }

                /// Location General Permission
                if (LastStep == CurrentStep.LocationGeneral)
                {
                    // Unlike the location-app block, this one does not rewind Step or return.
                    // After the request, control goes on to the checks for the page now in Step.
                    bool isLocationSettingEnabled = DependencyService.Get<IPermissionChecker>().IsGeneralLocationSettingGranted;

                    if (!isLocationSettingEnabled)
                    {
                        DependencyService.Get<IPermissionChecker>().RequestGeneralLocationSettings();
                    }
                }

                /// Push Permission
                if (LastStep == CurrentStep.Push)
                {
                    // A push state other than Set opens the system settings. There is no rewind,
                    // so the walkthrough continues with whichever page Step names.
                    PushStateApp notificationState = DependencyService.Get<IPermissionChecker>().PushState;

                    if (notificationState != PushStateApp.Set)
                    {
                        DependencyService.Get<IPermissionChecker>().OpenSettings();
                    }
                }

                /// Bluetooth Permission
                if (LastStep == CurrentStep.Bluetooth)
                {
                    // Because of new permissions should be requested.
                    if (DeviceInfo.Version.Major >= 12 && !DependencyService.Get<IPermissionChecker>().CheckBluetoothPermission())
                    {
                        // On major version 12 or higher without the permission, the request is
                        // made and the user is held on the Bluetooth page. LastStep becomes
                        // Specific2 (6), so the next call also re-enters the Specific2 forward
                        // block.
                        DependencyService.Get<IPermissionChecker>().RequestBluetooth();
                        RefreshScreen = true;
                        Step = CurrentStep.Bluetooth;
                        LastStep = Step - 1;
                        changeBluetoothText = false;
                        return WalkthroughMove.moveSpecific;
                    }

                    // Reached below major version 12, or when the permission is already held.
                    // RequestBluetooth is called in either case before tracking is checked.
                    DependencyService.Get<IPermissionChecker>().RequestBluetooth();

                    /// Probably it is already started but user might close the app when its starting process. This ensures that service is starting after activation. 
                    if(!DependencyService.Get<IPermissionChecker>().TrackingStarted)
                    {
                        // TrackingStarted is set only after StartServices completes. If Start
                        // throws, the exception leaves PermissionHandling with the flag still
                        // false, and a later pass tries again.
                        await StartServices();
                        DependencyService.Get<IPermissionChecker>().TrackingStarted = true;
                    }
                }

                /// Activity Recognition Permission.
                if (LastStep == CurrentStep.ActivityRecognition)
                {
                    // NotAvaible skips this block entirely. Denied opens settings, and any other
                    // state goes to the request branch. Both of those hold the user on
                    // ActivityRecognition with LastStep = Push (3), so the next call also reruns
                    // the Push forward block.
                    LocationStateAndroid motionState = await DependencyService.Get<IPermissionChecker>().IsMotionPermissionGrantedAndroid();
                    if (motionState != LocationStateAndroid.NotAvaible)
                    {
                        if (motionState == LocationStateAndroid.Denied)
                        {
                            DependencyService.Get<IPermissionChecker>().OpenSettings();
                            RefreshScreen = true;
                            Step = CurrentStep.ActivityRecognition;
                            LastStep = Step - 1;
                            changeactivityRecognitionText = false;
                            return WalkthroughMove.moveSpecific;
                        }
                        else
                        {
                           // The request is awaited before the rewind, so the returned
                           // moveSpecific follows the request call finishing.
                           await DependencyService.Get<IPermissionChecker>().RequestMotionPermissionAndroid();
                            RefreshScreen = true;
                            Step = CurrentStep.ActivityRecognition;
                            LastStep = Step - 1;
                            changeactivityRecognitionText = false;
                            return WalkthroughMove.moveSpecific;
                        }
                    }
                } // Not available permission for Android API < 29


                /// Step Samsung. Battery optimizer handling
                if (LastStep == CurrentStep.Specific)
                {

                    // samsungOptimizer is static and was set by the Specific branch on an earlier
                    // call, when that page was shown. It decides here which action runs once the
                    // user leaves the page.
                    if (samsungOptimizer == SamsungOptimizer.OptimizerApp)
                    {
                        // Only NotNeverCharging reopens the optimizer prompt and holds the page.
                        // LastStep becomes ActivityRecognition (4), so the next call reruns the
                        // activity-recognition forward block, which can itself rewind to
                        // ActivityRecognition.
                        if (DependencyService.Get<IPermissionChecker>().BatteryOptimizerCurrentState() == BatteryOptimizerState.NotNeverCharging)
                        {
                            DependencyService.Get<IPermissionChecker>().CheckBatteryOptimizer();
                            RefreshScreen = true;
                            Step = CurrentStep.Specific;
                            LastStep = Step - 1;
                            return WalkthroughMove.moveSpecific;
                        }
                    }                       // Specific Samsung version 16
                    else if (samsungOptimizer == SamsungOptimizer.DeviceCare)
                    {
                        // The DeviceCare and LoolCare paths open the optimizer screen without
                        // rewinding, so the walkthrough goes on to the page in Step.
                        DependencyService.Get<IPermissionChecker>().OpenSamsungOptimizer(SamsungOptimizer.DeviceCare);
                    }                       // Specific Samsung version < 16
                    else if (samsungOptimizer == SamsungOptimizer.LoolCare)
                    {
                        DependencyService.Get<IPermissionChecker>().OpenSamsungOptimizer(SamsungOptimizer.LoolCare);
                    }                       // Specific Samsung lool.care

                }
               
                /// Step Huawei
                if (LastStep == CurrentStep.Specific2)
                {
                    // Device holds the tag written by the Specific2 branch on an earlier call; the
                    // screen opens only when it matches this string.
                    if (Device == "Huawei")
                    {
                        DependencyService.Get<IPermissionChecker>().OpenHuaweiStartCallable();
                    }
                } //Activated device-specific attempts
            }

            /// If step is new. Location App Permission.
            if (Step == CurrentStep.LocationApp)
            {
                // changeLocationText is still false right after a rewind, so this assignment
                // updates the state but keeps the shown text. Setting the flag true afterwards
                // lets later assignments rewrite the text again.
                LocationPermission = CheckPermissionGranted();
                changeLocationText = true;

                /// If permission is good to go move on next step.
                if (LocationPermission == LocationStateAndroidDetail.SetForeground && Step > LastStep)
                {
                    return WalkthroughMove.moveNext;
                }
            }

            /// If step is new. Location General Permission.
            if (Step == CurrentStep.LocationGeneral)
            {
                bool isLocationSettingEnabled = DependencyService.Get<IPermissionChecker>().IsGeneralLocationSettingGranted;

                // The text is refreshed on every pass. A forward move advances at once when the
                // setting is already on; otherwise the page stays with the request wording.
                if (!isLocationSettingEnabled)
                {
                    GeneralLocationText = AppResources.WalkthroughTextLocationGeneral;
                }
                else
                {
                    GeneralLocationText = AppResources.WalkthroughTextLocationGeneralSet;
                    /// If permission is good to go move on next step.
                    if (Step > LastStep)
                    {
                        return WalkthroughMove.moveNext;
                    }
                }
            }

            /// If step is new. Push Permission.
            if (Step == CurrentStep.Push)
            {
                PushStateApp notificationState = DependencyService.Get<IPermissionChecker>().PushState;

                // Only the Set state advances, and only on a forward move. Otherwise the settings
                // wording is shown and the final stay is reached.
                if (notificationState == PushStateApp.Set)
                {

                    PushText = AppResources.WalkthroughTextPushSet;

                    /// If permission is good to go move on next step.
                    if (Step > LastStep)
                    {
                        return WalkthroughMove.moveNext;
                    }
                }

                else
                {
                    PushText = AppResources.WalkthroughTextPushSettings;
                }

            }

            // Activity Permission 
            if (Step == CurrentStep.ActivityRecognition)
            {
                LocationStateAndroid motionState = await DependencyService.Get<IPermissionChecker>().IsMotionPermissionGrantedAndroid();
              
                // NotAvaible always returns moveNext. On a backward visit, Step is first
                // decremented: with Step = ActivityRecognition (4) and LastStep = Specific (5),
                // Step becomes Push (3) before the return.
                if (motionState == LocationStateAndroid.NotAvaible)
                {
                    ActivityRecognitionText = AppResources.WalkthroughTextActivityiOSSet;
                    if (Step > LastStep)
                    {
                        return WalkthroughMove.moveNext;
                    }
                    else
                    {
                        Step = Step - 1;
                        return WalkthroughMove.moveNext;
                    }
                } // Not available for android < 29
                else
                {
                    // After a rewind from the forward block the flag is false, so the text set
                    // before the rewind is kept for this one pass. It is then turned back on.
                    if (changeactivityRecognitionText)
                    {

                        if (motionState == LocationStateAndroid.Denied)
                        {
                            ActivityRecognitionText = AppResources.WalkthroughTextActivityAndroidSettings;
                        }
                        else
                        {
                            ActivityRecognitionText = AppResources.WalkthroughTextActivityAndroid;
                        }
                    }
                    changeactivityRecognitionText = true;
                } // Available for android API = 29
            }

            /// Service Notification Step
            if (Step == CurrentStep.ServiceNotification)
            {

                // ServiceMessage may be called twice. A return of 27 or 26 picks its text and
                // stays on this page, and any other value advances.
                if (DependencyService.Get<IPermissionChecker>().ServiceMessage() == 27)
                {
                    ForegroundText = AppResources.ForegroundServiceText;
                    return WalkthroughMove.stay;
                }

                else if (DependencyService.Get<IPermissionChecker>().ServiceMessage() == 26)
                {
                    ForegroundText = AppResources.ForegroundServiceTextO;
                    return WalkthroughMove.stay;
                }

                else
                {
                   return WalkthroughMove.moveNext;
                }
            }


            /// For special attempts
            if (Step == CurrentStep.Specific)
            {
                // Every case here returns, so code after this branch never runs for the Specific
                // page. NotNeverCharging stays, and Settings advances, but both record
                // OptimizerApp so the forward block checks the optimizer state again when the user
                // leaves.
                switch (DependencyService.Get<IPermissionChecker>().BatteryOptimizerCurrentState())
                {
                    case BatteryOptimizerState.NotNeverCharging:
                        {
                            SpecificText = AppResources.WalkthroughBatteryOptimizer;
                            samsungOptimizer = SamsungOptimizer.OptimizerApp;
                            return WalkthroughMove.stay;
                        }
                    case BatteryOptimizerState.Settings:
                        {
                            SpecificText = AppResources.WalkthroughBatteryOptimizer;
                            samsungOptimizer = SamsungOptimizer.OptimizerApp;
                            return WalkthroughMove.moveNext;
                        }
                    default:
                        {
                            
                            // IsSamsungOptimizerCallable can be called twice, once for DeviceCare
                            // and once for LoolCare. A match stores the tag and optimizer choice,
                            // and the page stays; no match advances without changing SpecificText.
                            if (DependencyService.Get<IPermissionChecker>().IsSamsungOptimizerCallable() == SamsungOptimizer.DeviceCare)
                            {
                                Device = "Samsung";
                                SpecificText = AppResources.WalkthroughTextSpecificSamsung;
                                samsungOptimizer = SamsungOptimizer.DeviceCare;
                                return WalkthroughMove.stay;
                            }

                            else if(DependencyService.Get<IPermissionChecker>().IsSamsungOptimizerCallable() == SamsungOptimizer.LoolCare)
                            {
                                Device = "Samsung";
                                SpecificText = AppResources.WalkthroughTextSpecificSamsungLool;
                                samsungOptimizer = SamsungOptimizer.LoolCare;
                                return WalkthroughMove.stay;
                            }

                            else
                            {
                                return WalkthroughMove.moveNext;
                            }
                        }
                }

                
            }

           
            /// For Huawei activity
            if (Step == CurrentStep.Specific2)
            {
                // When the check returns true, the tag is stored for the Specific2 forward block
                // and the page stays; otherwise the page is skipped.
                if (DependencyService.Get<IPermissionChecker>().IsHuaweistartCallable())
                {
                    Device = "Huawei";
                    SpecificText2 = AppResources.WalkthroughTextSpecificHuawei;
                    return WalkthroughMove.stay;
                }
                else
                 {
                    return WalkthroughMove.moveNext;
                }
            }

            /// For bluetooth permission
            if(Step == CurrentStep.Bluetooth)
            {
                // Below major version 12 the text keeps what the constructor set. On 12 or higher
                // it flips to the plain wording once the permission is held.
                if(DeviceInfo.Version.Major >= 12)
                {
                    if (DependencyService.Get<IPermissionChecker>().CheckBluetoothPermission())
                    {
                        BluetoothText = AppResources.WalkthroughTextBluetooth;
                    }
                    else
                    {
                        BluetoothText = AppResources.WalkthroughTextBluetooth12;
                    }
                }
                changeBluetoothText = true;
            }

            // Reached for pages with no branch of their own (Welcome, End) and for any branch
            // above that did not return, such as LocationApp without foreground access.
            return WalkthroughMove.stay;
        }


        /// <summary>
        /// Finish this instance.
        /// </summary>
        public void Finish()
        {
           
            // Reassigning LocationPermission refreshes the state and, when changeLocationText is
            // true, the location text, before the instructions are marked finished.
            LocationPermission = CheckPermissionGranted();
            AppUser.InstructionFinished = true;
            // ProjectState is only ever raised to ProjectCreated here, never lowered; a user
            // already at a later step keeps it.
            if (AppUser.ProjectState < ProjectStep.ProjectCreated)
                AppUser.ProjectState = ProjectStep.ProjectCreated;

            NavigationHelper.AppNavigation();
        }

        /// <summary>
        /// Starts the services.
        /// </summary>
        /// <returns>The services.</returns>
        public async Task StartServices()
        {
            // ConfigureAwait(false) affects only the rest of this method, which is empty. The
            // await in PermissionHandling captures its own context, so TrackingStarted is set back
            // in the caller's context.
            await DependencyService.Get<ITrackingService>().Start(false).ConfigureAwait(false);
        }
    }
}
