using System;
using System.Threading.Tasks;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.DependancyInterfaces;
using DormeLia.ViewModels;
using DormeLia.Views;
using Xamarin.Forms;
using static DormeLia.BLL_Track.Login;
using Device = Xamarin.Forms.Device;

namespace DormeLia
{
    /// <summary>
    /// Chooses the app's root page from how far the user has come: login, consent, verification,
    /// walkthrough, permissions, a reference-day notice, and finally the home screen. Each step
    /// sets its flag and calls AppNavigation again, which moves on to the next page still due.
    /// </summary>
    public static class NavigationHelper
    {
        /// <summary>
        /// Set by AllPermissionsGranted: true on iOS when only precise location is missing.
        /// </summary>
        public static bool OnlyPreciseLocationMissing { get; private set; }

        /// <summary>
        /// Replaces the root with the page the user's state calls for, inside a new navigation
        /// page, so the earlier stack is discarded.
        /// </summary>
        public static void AppNavigation()
        {
            // At the app's start the user may still be read from the database in the background;
            // the page waits for that start-up (InitAsync shares a running one).
            if (AppUser == null)
                Task.Run(async () => await MainTracker.InitAsync(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments))).Wait();
            Application.Current.MainPage = new NavigationPage(NextPage()) { BarBackground = Brush.White };
        }

        static Page NextPage()
        {
            // A user read from the database before the first login is not logged in; a refused
            // login or a logout sets the same state.
            if (AppUser == null || AppUser.Login == LoginState.NotLoggedIn)
                return new LoginPage();

            if (!AppUser.DataProtectAgrreement)
                return new DataProtectionPage(true);

            if (!AppUser.Verification)
                return new VerificationPage();

            if (!AppUser.InstructionFinished)
            {
                if (Device.RuntimePlatform == Device.iOS)
                    return new WalkthroughiOSPage();
                return new WalkthroughAndroidPage(false);
            }

            // Permissions matter only while data is still recorded, i.e. up to the reference day,
            // as on the home screen.
            if (AppUser.ProjectState <= ProjectStep.ReferenceDay && !AllPermissionsGranted())
                return new PermissionPage(OnlyPreciseLocationMissing);

            if (AppUser.ReferenceDayChangeShow != ReferenceDayChange.None)
                return new NewReferenceDay(CallNewReferenceDay.App);

            return new MainPage();
        }

        /// <summary>
        /// Location (always, and on Android the device's location setting) and notifications must
        /// be granted; on iOS also precise location. Sets OnlyPreciseLocationMissing.
        /// </summary>
        public static bool AllPermissionsGranted()
        {
            var permissions = DependencyService.Get<IPermissionChecker>();
            var pushGranted = permissions.PushState != PushStateApp.NotGranted;

            if (Device.RuntimePlatform == Device.iOS)
            {
                var locationGranted = permissions.IsLocationPermissionGrantediOS == LocationStateiOS.Always;
                var precise = permissions.PreciseLocation();
                OnlyPreciseLocationMissing = locationGranted && pushGranted && !precise;
                return locationGranted && pushGranted && precise;
            }

            OnlyPreciseLocationMissing = false;
            return permissions.IsLocationPermissionGrantedDetail == LocationStateAndroidDetail.AllPermissionsGranted
                && permissions.IsGeneralLocationSettingGranted
                && pushGranted;
        }
    }
}
