/*
 * Drives an iOS permission walkthrough that steps through welcome, location, location settings,
 * notification, activity recognition, Bluetooth and end screens. Callers set Step and LastStep and
 * then call PermissionHandling. When Step is ahead of LastStep, it first acts on the page just
 * left, by requesting a permission or opening settings through the IPermissionChecker from
 * DependencyService. It then sets the bound text for the current page and returns whether the
 * walkthrough should advance past it. The close, next and skip commands wrap caller-supplied async
 * actions behind busy flags, so a repeated tap while an action runs does nothing. The instance
 * subscribes itself to location authorization changes and unsubscribes once the state is decided
 * or in Dispose.
 */
using DormeLia.BLL_Track;
using DormeLia.DependancyInterfaces;
using static DormeLia.BLL_Track.Login;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using DormeLia.Common;
using Plugin.DeviceInfo;

namespace DormeLia.ViewModels
{
    public class WalkthroughiOSViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Closes this page.
        /// </summary>
        private readonly Command _closeCommand;
        /// <summary>
        /// Shows the next page content.
        /// </summary>
        private readonly Command _moveNextCommand;

        /// <summary>
        /// Skip next step
        /// </summary>
        private readonly Command _skipNextCommand;
        /// <summary>
        /// The action to close this page, implemented by subclass.
        /// </summary>
        private readonly Func<Task> _closeAction;
        /// <summary>
        /// The action to move page forward, implemented by subclass.
        /// </summary>
        private readonly Func<Task> _moveNextAction;

        /// <summary>
        /// The action to skip next step, implemented by subclass.
        /// </summary>
        private readonly Func<Task> _skipNextAction;

        /// <summary>
        /// Indicates whether the service is closing.
        /// </summary>
        private bool _closing;
        /// <summary>
        /// Indicates whether the service is moving next.
        /// </summary>
        private bool _movingNext;
        /// <summary>
        /// Set when leaving the location page with an undetermined location state, right after the
        /// when-in-use request. It later decides whether the settings page asks for permission
        /// again or opens settings, and whether the authorization callback switches to the
        /// change-to-always text. The settings page's fallback branch clears it.
        /// </summary>
        private bool askForWhenInUse;
        /// <summary>
        /// Set once settings were opened while leaving the location page. On iOS 13 or later, while
        /// it stays false, the settings page keeps its iOS 13 text and does not return early.
        /// </summary>
        private bool locationSettingsShowed;

        /// <summary>
        /// The declaration order matters: PermissionHandling treats Step &gt; LastStep as a forward
        /// move, and its Step -= 1 relies on Notification coming right before ActivityRecognition.
        /// </summary>
        public enum CurrentStep
        {
            Welcome,
            LocationApp,
            LocationAppSettings,
            Notification,
            ActivityRecognition,
            Bluetooth,
            End,
        }

        /// <summary>
        /// Starts with an empty handler, so the event always has a subscriber even before the view
        /// binds.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (sender, args) => { };

        /// <summary>
        /// Both location texts start with the same resource string; PermissionHandling replaces
        /// them depending on the permission state and iOS version.
        /// </summary>
        private string locationText = DormeLia.Resx.AppResources.WalkthroughTextLocationiOS;
        private string locationTextSettings = DormeLia.Resx.AppResources.WalkthroughTextLocationiOS;

        /// <summary>
        /// Plain auto-properties with no change notification; PermissionHandling reads both to tell
        /// which page was left and which is shown.
        /// </summary>
        public CurrentStep Step { get; set; }
        public CurrentStep LastStep { get; set; }
        /// <summary>
        /// Starts true. The authorization callback sets it false when only when-in-use was granted
        /// after the request, and the settings page sets it true again in its fallback branch.
        /// </summary>
        private bool showSkip = true;

        /// <summary>
        /// These texts are public fields; assigning a field directly skips the PropertyChanged
        /// event that its property setter raises.
        /// </summary>
        public string pushText = DormeLia.Resx.AppResources.WalkthroughTextPushiOS;
        public string bluetoothText = DormeLia.Resx.AppResources.WalkthroughTextBluetoothiOS;
        private string activityRecognitionText = DormeLia.Resx.AppResources.WalkthroughTextActivityiOS;
        public string endText = DormeLia.Resx.AppResources.WalkthroughTextEnd;


        /// <summary>
        /// Saves the actions for later use in several commands. The commands do not have parameters.
        /// </summary>
        /// <param name="closeAction">The action to close this page, implemented by subclass.</param>
        /// <param name="moveNextAction">The action to move page forward, implemented by subclass.</param>
        /// <param name="skipNextAction">The action to skip next step, implemented by subclass.</param>
        public WalkthroughiOSViewModel(Func<Task> closeAction, Func<Task> moveNextAction, Func<Task> skipNextAction)
        {
            // Asks the permission checker to determine the push state up front, since
            // PermissionHandling reads PushState when it reaches the notification page.
            DependencyService.Get<IPermissionChecker>().DeterminePushState();
            _closeAction = closeAction;
            _moveNextAction = moveNextAction;
            _skipNextAction = skipNextAction;
            // Each command's can-execute test reads a busy flag, and that flag's setter refreshes
            // the command when the flag flips.
            _closeCommand = new Command(async () => await Close(), () => !Closing);
            _moveNextCommand = new Command(async () => await MoveNext(), () => !MovingNext);
            // Skip uses the same MovingNext flag as move-next, so while either action runs,
            // neither the skip nor the move-next command starts another action.
            _skipNextCommand = new Command(async () => await SkipNext(), () => !MovingNext);
        }

        public string LocationText
        {
            get
            {
                return locationText;
            }
            set
            {
                locationText = value;
                // Raised on every assignment, even when the value is unchanged.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LocationText"));
            }
        }

        public string LocationTextSettings
        {
            get
            {
                return locationTextSettings;
            }
            set
            {
                locationTextSettings = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LocationTextSettings"));
            }
        }


        public bool ShowSkip
        {
            get
            {
                return showSkip;
            }
            set
            {
                showSkip = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowSkip"));
            }
        }

        public string PushText
        {
            get
            {
                return pushText;
            }
            set
            {
                pushText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PushText"));
            }
        }

        public string BluetoothText
        {
            get
            {
                return bluetoothText;
            }
            set
            {
                bluetoothText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BluetoothText"));
            }
        }

        public string ActivityRecognitionText
        {
            get
            {
                return activityRecognitionText;
            }
            set
            {
                activityRecognitionText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ActivityRecognitionText"));
            }
        }

        public string EndText
        {
            get
            {
                return endText;
            }
            set
            {
                endText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EndText"));
            }
        }

        /// <summary>
        /// Gets or sets whether the service is closing.
        /// </summary>
        public bool Closing
        {
            get { return _closing; }
            set
            {
                // Only a real change flips the flag and refreshes the close command's can-execute
                // state, so setting the same value twice raises nothing.
                if (_closing != value)
                {
                    _closing = value;
                    _closeCommand.ChangeCanExecute();
                }
            }
        }
        /// <summary>
        /// Gets or sets whether the service is moving next.
        /// </summary>
        public bool MovingNext
        {
            get { return _movingNext; }
            set
            {
                // Only the move-next command is refreshed here, although the skip command's
                // can-execute test reads this same flag.
                if (_movingNext != value)
                {
                    _movingNext = value;
                    _moveNextCommand.ChangeCanExecute();
                }
            }
        }
        /// <summary>
        /// Service "close page" command.
        /// </summary>
        public ICommand CloseCommand { get { return _closeCommand; } }
        /// <summary>
        /// Service "move page forward" command.
        /// </summary>
        public ICommand MoveNextCommand { get { return _moveNextCommand; } }

        /// <summary>
        /// Service "skip next step" command.
        /// </summary>
        public ICommand SkipNextCommand { get { return _skipNextCommand; } }

        /// <summary>
        /// The service implementation of closing this page.
        /// </summary>
        private async Task Close()
        {
            // A call made while an earlier close is still awaiting returns at once. The finally
            // block clears the flag even if the action throws, and the exception still propagates.
            if (!Closing)
            {
                Closing = true;
                try
                {
                    await _closeAction();
                }
                finally { Closing = false; }
            }
        }

        /// <summary>
        /// The service implementation of moving page forward.
        /// </summary>
        private async Task MoveNext()
        {
            // Same guard as Close: the flag is set before awaiting and cleared in finally, so a
            // failing action does not leave the command disabled.
            if (!MovingNext)
            {
                MovingNext = true;
                try
                {
                    await _moveNextAction();
                }
                finally { MovingNext = false; }
            }
        }

        /// <summary>
        /// The service implementation of skipping the next step.
        /// </summary>
        private async Task SkipNext()
        {
            // Shares MovingNext with MoveNext, so a skip is ignored while a move-next is running,
            // and the reverse.
            if (!MovingNext)
            {
                MovingNext = true;
                try
                {
                    await _skipNextAction();
                }
                finally { MovingNext = false; }
            }
        }

        /// <summary>
        /// Handles the Permissions, e.g. call Permission Service.
        /// Return indicator if the page should move, or stay.
        /// moveNext: Move to next page
        /// stay: stay on current page
        /// </summary>
        public async Task<WalkthroughMove> PermissionHandling(bool skip = false)
        {
            // Not first page
            if (Step > LastStep) // Task of last Page
            {
                // Leaving the location page. From an undetermined state, it requests when-in-use
                // access and subscribes for authorization changes. From any other state except
                // Always, it requests permission, records that settings were shown and opens
                // settings. When the state is already Always, nothing is done here.
                if (LastStep == CurrentStep.LocationApp)
                {
                    if (DependencyService.Get<IPermissionChecker>().IsLocationPermissionGrantediOS == LocationStateiOS.NotDetermined)
                    {
                        askForWhenInUse = true;
                        DependencyService.Get<IPermissionChecker>().RequestLocationWhenInUse();
                        DependencyService.Get<IPermissionChecker>().AddLocationEvent(this);
                    }
                    else if (DependencyService.Get<IPermissionChecker>().IsLocationPermissionGrantediOS != LocationStateiOS.Always)
                    {
                        DependencyService.Get<IPermissionChecker>().RequestLocationPermission();
                        locationSettingsShowed = true;
                        DependencyService.Get<IPermissionChecker>().OpenSettings();
                    }
                }
                if (LastStep == CurrentStep.LocationAppSettings)
                {
                    // Leaving the settings page on iOS 13 or later, and only if settings were not
                    // already opened from the location page. A skip shows an alert. Otherwise it
                    // asks again when when-in-use was requested earlier, else opens settings. In
                    // every other case leaving this page does nothing.
                    if (CrossDeviceInfo.Current.VersionNumber.Major >= 13 && locationSettingsShowed == false)
                    {
                        if (skip == true)
                        {
                            string message = DormeLia.Resx.AppResources.WalkthroughTextLocationiOSSettings13Skip;
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(DormeLia.Resx.AppResources.WalkthroughHeaderLocation, message, "OK");
                        }
                        else
                        {
                            if (askForWhenInUse == true)
                            {
                                DependencyService.Get<IPermissionChecker>().RequestLocationPermission();
                            }
                            else
                            {
                                DependencyService.Get<IPermissionChecker>().OpenSettings();
                            }
                        }
                    }
                }

                // Leaving the notification page: settings are opened only when push was denied,
                // but registration for push notifications runs in every case.
                if (LastStep == CurrentStep.Notification)
                {
                    if (DependencyService.Get<IPermissionChecker>().PushState == PushStateApp.Denied)
                    {
                        DependencyService.Get<IPermissionChecker>().OpenSettings();
                    }

                    DependencyService.Get<IPermissionChecker>().RegisterPushNotification();
                }

                if (LastStep == CurrentStep.ActivityRecognition)
                {
                    // Motion permission is reported with the same LocationStateiOS enum as
                    // location. A denied state opens settings; any other state awaits the motion
                    // request.
                    if (DependencyService.Get<IPermissionChecker>().IsMotionPermissionGrantediOS == LocationStateiOS.Denied)
                    {
                        DependencyService.Get<IPermissionChecker>().OpenSettings();
                    }
                    else
                    {
                        await DependencyService.Get<IPermissionChecker>().RequestMotionPermission();
                    }
                }
                if (LastStep == CurrentStep.Bluetooth)
                {
                    // Leaving the Bluetooth page always requests Bluetooth and refreshes the push
                    // state. When location access is still below Always, it asks for location once
                    // more, passing true.
                    if (DependencyService.Get<IPermissionChecker>().NeedsBluetoothPermission() == BluetoothStateApp.Denied)
                    {
                        DependencyService.Get<IPermissionChecker>().OpenSettings();
                    }

                    DependencyService.Get<IPermissionChecker>().RequestBluetooth();
                    DependencyService.Get<IPermissionChecker>().DeterminePushState();
                    
                    if (DependencyService.Get<IPermissionChecker>().IsLocationPermissionGrantediOS != LocationStateiOS.Always)
                    {
                        DependencyService.Get<IPermissionChecker>().RequestLocationPermission(true);
                    }
                    
                }
            }

            // Move!
            if (Step == CurrentStep.LocationApp)
            {
                // Location page. When access is already Always, it returns moveNext on a forward
                // move, so the page is passed over; for example, going forward from Welcome with
                // Always advances at once. Otherwise it only sets the text by state and iOS
                // version, and falls through to the final stay.
                DependencyService.Get<IPermissionChecker>().DeterminePushState();
                if (DependencyService.Get<IPermissionChecker>().IsLocationPermissionGrantediOS == LocationStateiOS.Always)
                {
                    // Place Text should be changeable from locked to unlocked.
                    LocationText = DormeLia.Resx.AppResources.WalkthroughTextLocationiOSSet;
                    if (Step > LastStep) // Task of last Page
                        return WalkthroughMove.moveNext;
                    else
                        return WalkthroughMove.stay;
                }
                else
                {
                    if (DependencyService.Get<IPermissionChecker>().IsLocationPermissionGrantediOS == LocationStateiOS.NotDetermined)
                    {
                        if (CrossDeviceInfo.Current.VersionNumber.Major >= 13)
                        {
                            LocationText = DormeLia.Resx.AppResources.WalkthroughTextLocationiOS13;
                        }
                        else
                        {
                            LocationText = DormeLia.Resx.AppResources.WalkthroughTextLocationiOS;
                        }
                    }
                    else
                    {
                        LocationText = DormeLia.Resx.AppResources.WalkthroughTextLocationiOSSettings;
                    }
                    // Place Text should be locked.
                }
            }

            // With Update >= 13.2, this is no longer the case. The Popups are now popping up again, hence the need for that page.
            if (Step == CurrentStep.LocationAppSettings)
            {
                // Settings page. On iOS 13 or later, before settings were opened, it only sets the
                // iOS 13 text and falls through to stay. In any other case it sets the text and
                // then returns moveNext whenever the move was forward, whatever the permission
                // state.
                if (CrossDeviceInfo.Current.VersionNumber.Major >= 13 && locationSettingsShowed == false)
                {
                    LocationTextSettings = DormeLia.Resx.AppResources.WalkthroughTextLocationiOSSettings13;
                }
                else
                {
                    LocationStateiOS currentState = DependencyService.Get<IPermissionChecker>().IsLocationPermissionGrantediOS;
                    // Only when-in-use was granted after the explicit request, so the text asks to
                    // change to Always.
                    if (askForWhenInUse == true && currentState == LocationStateiOS.Whenintuse)
                    {
                        LocationTextSettings = DormeLia.Resx.AppResources.WalkthroughTextLocationiOSChangeToAlways;
                        // Needs to be updated in ChangeLocationText();
                    }
                    else
                    {
                        // We simply show it ;-(
                        ShowSkip = true;
                        askForWhenInUse = false;
                        LocationTextSettings = DormeLia.Resx.AppResources.WalkthroughTextLocationiOSSet;
                    }

                    // Place Text should be locked.
                    if (Step > LastStep) // Task of last Page
                        return WalkthroughMove.moveNext;
                    else
                        return WalkthroughMove.stay;
                }
            }



            // Notification page: an authorized state advances on a forward move, or stays. Any
            // other state only picks the request or settings text and stays.
            if (Step == CurrentStep.Notification)
            {
                if (DependencyService.Get<IPermissionChecker>().PushState == PushStateApp.Authorized)
                {
                    // Change Text.
                    PushText = DormeLia.Resx.AppResources.WalkthroughTextPushiOSSet;
                    if (Step > LastStep) // Task of last Page
                        return WalkthroughMove.moveNext;
                    else
                        return WalkthroughMove.stay;
                }
                else if (DependencyService.Get<IPermissionChecker>().PushState == PushStateApp.NotDetermined)
                {
                    PushText = DormeLia.Resx.AppResources.WalkthroughTextPushiOS;
                }
                else
                {
                    PushText = DormeLia.Resx.AppResources.WalkthroughTextPushiOSSettings;
                }
            }

            // The Bluetooth page only sets its text by iOS version and denial state, and never
            // returns moveNext itself.
            if (Step == CurrentStep.Bluetooth)
            {
                if (CrossDeviceInfo.Current.VersionNumber.Major >= 13)
                {
                    BluetoothStateApp needed = DependencyService.Get<IPermissionChecker>().NeedsBluetoothPermission();
                    if (needed == BluetoothStateApp.Denied)
                    {
                        BluetoothText = DormeLia.Resx.AppResources.WalkthroughTextBluetoothiOSSettings;
                    }
                    else
                    {
                        BluetoothText = DormeLia.Resx.AppResources.WalkthroughTextBluetoothiOS13;
                    }
                }
                else
                {
                    BluetoothText = DormeLia.Resx.AppResources.WalkthroughTextBluetoothiOS;
                }

            }

            // Activity page. When motion access is granted, a forward move advances. A non-forward
            // move steps Step back one value, to Notification, before returning stay. Otherwise
            // only the text changes.
            if (Step == CurrentStep.ActivityRecognition)
            {
                LocationStateiOS currentState = DependencyService.Get<IPermissionChecker>().IsMotionPermissionGrantediOS;
                if (currentState == LocationStateiOS.Always || currentState == LocationStateiOS.Whenintuse)
                {
                    // Change Text.
                    ActivityRecognitionText = DormeLia.Resx.AppResources.WalkthroughTextActivityiOSSet;
                    if (Step > LastStep) // Task of last Page
                        return WalkthroughMove.moveNext;
                    else
                    {
                        Step -= 1;
                        return WalkthroughMove.stay;
                    }
                }
                else if (currentState == LocationStateiOS.NotDetermined)
                {
                    ActivityRecognitionText = DormeLia.Resx.AppResources.WalkthroughTextActivityiOS;
                }
                else
                {
                    ActivityRecognitionText = DormeLia.Resx.AppResources.WalkthroughTextActivityiOSSettings;
                }

            }

            // End page: picks the text by iOS version and refreshes the push state; it never
            // advances.
            if (Step == CurrentStep.End)
            {
                if (CrossDeviceInfo.Current.VersionNumber.Major >= 13)
                {
                    EndText = DormeLia.Resx.AppResources.WalkthroughTextEnd13;
                }
                else
                {
                    EndText = DormeLia.Resx.AppResources.WalkthroughTextEnd;

                }
                DependencyService.Get<IPermissionChecker>().DeterminePushState();
            }

            // Reached by every branch that did not return earlier, including a call with Step
            // equal to LastStep on a page not handled above.
            return WalkthroughMove.stay;
        }

        /// <summary>
        /// Marks the instruction as finished and raises ProjectState to GpsFinished only if it is
        /// lower, so a later stage is never lowered. Navigation waits for the user record to be
        /// saved first.
        /// </summary>
        public async Task Finish()
        {
            // Finish task.
            AppUser.InstructionFinished = true;
            if (AppUser.ProjectState < ProjectStep.GpsFinished)
            {
                AppUser.ProjectState = ProjectStep.GpsFinished;
            }
            await DbHandler.AddUpdateUser(AppUser);
            NavigationHelper.AppNavigation();
        }

        /// <summary>
        /// Sets the change-to-always text without touching ShowSkip, unlike the authorization
        /// callback.
        /// </summary>
        public void ChangeLocationText()
        {
            LocationTextSettings = DormeLia.Resx.AppResources.WalkthroughTextLocationiOSChangeToAlways;
        }


        /// <summary>
        /// Called on location authorization changes after the location page subscribed this
        /// instance. When only when-in-use was granted after the request, it shows the
        /// change-to-always text and hides skip. It unsubscribes once the state is no longer
        /// undetermined, so a callback that still reports NotDetermined keeps the subscription.
        /// </summary>
        public void LocationManager_DidChangeAuthorization(object sender, EventArgs e)
        {
            LocationStateiOS currentState = DependencyService.Get<IPermissionChecker>().IsLocationPermissionGrantediOS;
            if (askForWhenInUse == true && currentState == LocationStateiOS.Whenintuse)
            {
                LocationTextSettings = DormeLia.Resx.AppResources.WalkthroughTextLocationiOSChangeToAlways;
                ShowSkip = false;
            }
            if (currentState != LocationStateiOS.NotDetermined)
            {
                DependencyService.Get<IPermissionChecker>().RemoveLocationEvent(this);
            }
        }

        /// <summary>
        /// Removes the authorization subscription, whether or not the location page ever added it.
        /// </summary>
        public void Dispose()
        {
            DependencyService.Get<IPermissionChecker>().RemoveLocationEvent(this);
        }
    }
}
