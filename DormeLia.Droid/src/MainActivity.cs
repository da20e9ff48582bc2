/*
 * Hosts the Xamarin.Forms app as the launcher activity and does process-wide start-up. OnCreate
 * first initializes Sentry and swaps the splash theme for the main one. It then starts tracking
 * initialization on a background task and initializes the Essentials, Forms, image, popup and
 * current-activity libraries. It also checks location permissions, routes three
 * unhandled-exception sources to Sentry, registers broadcast receivers, and finally loads the
 * shared App. Permission results come back through OnRequestPermissionsResult, which forwards only
 * the two location request codes.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using DormeLia.BLL_Android;
using DormeLia.BLL_Android.Receiver;
using DormeLia.BLL_Track;
using Plugin.CurrentActivity;
using Rg.Plugins.Popup;
using Sentry;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DormeLia.Droid
{
    /// <summary>
    /// Because these configuration changes are listed, Android does not recreate the activity on
    /// rotation, UI-mode or screen-size changes; it keeps the running instance.
    /// </summary>
    [Activity(Label = "GARSATOR", Icon = "@mipmap/icon", RoundIcon = "@mipmap/ic_launcher_round", Theme = "@style/MainTheme.Splash", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize, Exported = true)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            {

                // Sentry is initialized first so that failures in every later start-up step can be
                // captured.
                SentryXamarin.Init(options =>
                {
                    options.Dsn = "https://00000000000000000000000000000000@sentry.example/0";
                    options.Debug = true;
                    // A sample rate of 1.0 sends every performance transaction, not a fraction of
                    // them.
                    options.TracesSampleRate = 1.0;
                    options.AddXamarinFormsIntegration();
                });
            }
            Window.RequestFeature(WindowFeatures.ActionBar);
            // The manifest's splash theme is shown during launch. It is replaced by MainTheme
            // before base.OnCreate, so the real layout uses the main theme.
            SetTheme(Resource.Style.MainTheme);
            base.OnCreate(savedInstanceState);
            Window.SetSoftInputMode(SoftInput.AdjustResize);

            // Starts before Forms.Init, but the work itself runs on a background task, so OnCreate
            // does not wait for it.
            InitTracking();

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);

            // Any permission prompt raised here answers through OnRequestPermissionsResult below.
            Permissions.CheckPermissions(this);

            PreventLinkerFromStrippingCommonLocalizationReferences();
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
        
            Popup.Init(this);
            // PermissionChecker and LocalWebView read CrossCurrentActivity.Current. Those calls
            // depend on this Init having run before the shared App loads.
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            
            // These receivers are registered at runtime on this activity's context instead of
            // through manifest attributes.
            AirplanModeReceiver receiver = new AirplanModeReceiver();
            RegisterReceiver(receiver, new IntentFilter("android.intent.action.AIRPLANE_MODE"));

            PowerConnectionReceiver powerConnectionReceiver = new PowerConnectionReceiver();
            RegisterReceiver(powerConnectionReceiver, new IntentFilter("android.intent.action.ACTION_POWER_CONNECTED"));

            AppUpdateReceiver updateReceiver = new AppUpdateReceiver();
            RegisterReceiver(updateReceiver, new IntentFilter("android.intent.action.MY_PACKAGE_REPLACED"));

            // A second AppUpdateReceiver instance is registered for the boot-completed action.
            AppUpdateReceiver bootReceiver = new AppUpdateReceiver();
            RegisterReceiver(bootReceiver, new IntentFilter("android.intent.action.BOOT_COMPLETED"));

            // Runs last, after every platform library and receiver above is ready.
            LoadApplication(new App());
            
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Other request codes are dropped, and base.OnRequestPermissionsResult is never
            // called.
            if ((requestCode == Permissions.RequestLocationId) || (requestCode == Permissions.RequestBackgroundLocationId))
                Permissions.RequestPermissionsResult(requestCode, permissions, grantResults, this);
        }

        /// <summary>
        /// Creating these calendars keeps their types referenced, so the linker does not strip them
        /// from the build.
        /// </summary>
        private void PreventLinkerFromStrippingCommonLocalizationReferences()
        {
            var gregorianCalendar = new GregorianCalendar();
            var persianCalendar = new PersianCalendar();
            var umAlQuraCalendar = new UmAlQuraCalendar();
        }

        void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            // Each handler wraps the original exception in one whose message names its source, so
            // Sentry reports show which hook caught it.
            var exception = new Exception("UnhandledExceptionRaiser", e.Exception);
            LogUnhandledException(exception);
        }

        static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            var exception = new Exception(nameof(TaskSchedulerOnUnobservedTaskException), unobservedTaskExceptionEventArgs.Exception);
            LogUnhandledException(exception);
        }

        static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            var exception = new Exception(nameof(CurrentDomainOnUnhandledException), unhandledExceptionEventArgs.ExceptionObject as Exception);
            LogUnhandledException(exception);
        }

        /// <summary>
        /// If capturing throws, the catch tries once to report that exception; a failure there
        /// escapes this method.
        /// </summary>
        internal static void LogUnhandledException(Exception exception)
        {
            try
            {

                SentrySdk.CaptureException(exception);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }

        public void InitTracking()
        {
            // AppStart is set synchronously, before the background work below begins.
            TrackingScheduler.AppStart = true;
            BLL_Track.Helper.LogExceptions(Task.Run(async () =>
            {
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

                // InitAsync is awaited before the notification channel is created, so a failure
                // there skips the channel setup and reaches LogExceptions.
                await MainTracker.InitAsync(path);
                var notification = new NotificationHelper(ApplicationContext);
                notification.IsPlayServicesAvailable();
                notification.CreateNotificationChannel();
            }));
        }

       
    }
}
