/*
 * Implements the shared permission interface on Android and is registered with the Xamarin.Forms
 * dependency service. Most members delegate to Permissions, MotionPermissions, BluetoothControll,
 * NotificationHelper or Helper. They pass the foreground activity from CrossCurrentActivity, so
 * the plugin must already be initialized. Location checks branch on the Android API level and
 * treat versions before 6.0 (API 23) as granted. iOS-only members return fixed values, and several
 * members have empty bodies.
 */
using DormeLia.BLL_Android;
using DormeLia.BLL_Android.Receiver;
using DormeLia.Common;
using DormeLia.DependancyInterfaces;
using DormeLia.Droid;
using DormeLia.ViewModels;
using System;
using Android.Provider;
using Android;
using Plugin.CurrentActivity;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using System.Threading.Tasks;

[assembly: Dependency(typeof(PermissionChecker))]


namespace DormeLia.Droid
{
    

    public partial class PermissionChecker : IPermissionChecker
    {
        
        /// <summary>
        /// Reports whether TrackingService is running; assignments are accepted and ignored.
        /// </summary>
        public bool TrackingStarted { get => TrackingService.IsServiceRunning; set {} }

        public void OpenSettings()
        {
            Helper.OpenAppSettings();
        }

        /// <summary>
        /// Written by PermissionGranted with its latest result, except in the Blocked case, which
        /// leaves it unchanged.
        /// </summary>
        private bool permissionGranted { get; set; }

        public LocationStateAndroid IsLocationPermissionGranted
        {
            get => PermissionGranted();
        }

        public LocationStateAndroidDetail IsLocationPermissionGrantedDetail 
        {            
            get
            {
                var activity = CrossCurrentActivity.Current?.Activity;

                // Runtime permissions exist only from API 23, so older devices always get
                // LocationOk.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    LocationStateAndroidDetail result = Permissions.CheckPermissions(activity);

                    if(result != LocationStateAndroidDetail.LocationOk)
                    {
                        // On API 23 to 28, a denied permission with "never ask again" set is
                        // reported as LocationAlways. For example, API 28 and blocked gives
                        // LocationAlways, while API 30 and blocked returns the CheckPermissions
                        // result unchanged.
                        if(Build.VERSION.SdkInt <= BuildVersionCodes.P && Permissions.IsNeverAskAgainChecked(activity))
                            return LocationStateAndroidDetail.LocationAlways;
                        else
                            return result;
                    }
                    else
                    {
                        return result;
                    }

                }
                else
                {
                    return LocationStateAndroidDetail.LocationOk;
                }
            }
        }
        public bool IsGeneralLocationSettingGranted
        {
            get => Permissions.IsLocationServicesAvailable();
        }

        public void RequestLocationPermission(bool startService = true)
        {
            var activity = CrossCurrentActivity.Current?.Activity;
            Permissions permissions = new();
            permissions.RequestPermissions(activity);
        }

        public void RequestLocationPermissionAndroidBackground()
        {
            var activity = CrossCurrentActivity.Current?.Activity;
            Permissions.RequestPermissionForBackgroundLocationWithoutMessage(activity);
        }

        /// <summary>
        /// Maps the detailed check to three states. LocationOk becomes Ok; a non-Ok result becomes
        /// Blocked when "never ask again" is set, otherwise NotGranted.
        /// </summary>
        private LocationStateAndroid PermissionGranted()
        {
            var activity = CrossCurrentActivity.Current?.Activity;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (Permissions.CheckPermissions(activity) != LocationStateAndroidDetail.LocationOk)
                {
                    if(Permissions.IsNeverAskAgainChecked(activity))
                        return LocationStateAndroid.Blocked;
                    else
                    {
                        permissionGranted = false;
                        return LocationStateAndroid.NotGranted;
                    }
                }
                else
                {
                        permissionGranted = true;
                        return LocationStateAndroid.Ok;

                    }
                }
            
            else
            {
                permissionGranted = true;
                return LocationStateAndroid.Ok;
            }
        }

        public void CheckGeneralLocationSettings()
        {
            
        }

        public void RequestGeneralLocationSettings()
        {
            var activity = CrossCurrentActivity.Current?.Activity;
            Permissions permissions = new();
            permissions.RequestGeneralLocation(activity);
        }

        public void RequestBluetooth()
        {
            BluetoothControll bluetooth = new();
            bluetooth.TurnBluetoothOn();
        }

        public bool CheckBluetoothPermission()
        {
            var activity = CrossCurrentActivity.Current?.Activity;

            BluetoothControll bluetooth = new();
            return bluetooth.CheckPermission(activity);
        }

        public void DeterminePushState()
        {
           
        }

        /// <summary>
        /// Push is reported as Blocked whenever the app's notification channel is disabled, even if
        /// notifications in general are allowed.
        /// </summary>
        public PushStateApp PushState 
        { 
            get
            {
                bool enabled = NotificationHelper.IsNotificationChannelEnabled();
                if (!enabled)
                {
                    return PushStateApp.Blocked;
                }
                else return PushStateApp.Allowed;
            }
        }

        /// <summary>
        /// Fixed values that satisfy the iOS members of the interface on Android.
        /// </summary>
        public LocationStateiOS IsLocationPermissionGrantediOS
        {
            get => LocationStateiOS.NotGranted;
        }

        public LocationStateiOS IsMotionPermissionGrantediOS()
        {

            return LocationStateiOS.AlwaysGranted;
        }

        public void RegisterPushNotification()
        {
            
        }

        public SamsungOptimizer IsSamsungOptimizerCallable()
        {
           return Helper.SamsungOpenBatteryOptimizerIsCallable();            
        }

        public void OpenSamsungOptimizer(SamsungOptimizer samsungOptimizer)
        {
            Helper.SamsungOpenBatteryOptimizer(samsungOptimizer);
        }

        /// <summary>
        /// Returns an API-level code. API 27 or newer gives 27, API 26 gives 26, and anything older
        /// gives 0; for example, Android 9 (API 28) returns 27.
        /// </summary>
        public short ServiceMessage()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.OMr1)
            {
                return 27;
            }
            else if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                return 26;
            }
            else return 0;
        }

        public string GetAndroidManufacturer()
        {
            return Helper.GetManufacturer();
        }

        public bool CheckBatteryOptimizer()
        {

            return Helper.CheckBatteryOptimizer(Android.App.Application.Context);
        }
        public BatteryOptimizerState BatteryOptimizerCurrentState()
        {
            return Helper.BatteryOptimizerCurrentState();
        }

        /// <summary>
        /// Returns null rather than a Task; the Android motion flow is in
        /// RequestMotionPermissionAndroid.
        /// </summary>
        public Task RequestMotionPermission()
        {
            return null;
        }

        public async Task RequestMotionPermissionAndroid()
        {
            MotionPermissions permissions = new();
            LocationStateAndroid checkResult = await permissions.CheckMotionPermission(CrossCurrentActivity.Current.Activity);
            // The permission is requested only when it is NotGranted; Ok and Blocked results
            // request nothing.
            if (checkResult == LocationStateAndroid.NotGranted)
            {
                await permissions.RequestMotionActivity(CrossCurrentActivity.Current.Activity);
             }
        }

        

        public async Task<LocationStateAndroid> IsMotionPermissionGrantedAndroid()
        {
            MotionPermissions permissions = new();
            return await permissions.CheckMotionPermission(CrossCurrentActivity.Current.Activity);
        }

        public LocationStateAndroid IsMotionPermissionGranted()
        {
            // Uses the static synchronous check of MotionPermissions, unlike the awaited instance
            // call above.
            return MotionPermissions.CheckMotionPermission(CrossCurrentActivity.Current.Activity);
        }

        public bool PreciseLocation()
        {
            return true;
        }

        public bool IsAutoResetActivated()
        {
            return Permissions.IsAutoResetEnabled();
        }

        public void RequestAutoRequestDisable(string message)
        {
           Permissions.OpenAutoReset(CrossCurrentActivity.Current.Activity, message);
        }

        public bool IsHuaweistartCallable()
        {

            return Helper.HuaweiOpenStartOptimizerisCallable();
        }
        public void OpenHuaweiStartCallable()
        {
            Helper.HuaweiOpenStartOptimizer();
        }

        /// <summary>
        /// The iOS members of the shared interface; on Android the motion state comes from the
        /// method above and the location events are not used.
        /// </summary>
        LocationStateiOS IPermissionChecker.IsMotionPermissionGrantediOS => IsMotionPermissionGrantediOS();

        /// <summary>
        /// Forwards to RequestLocationPermission, so while-in-use and general location requests
        /// behave the same here.
        /// </summary>
        public void RequestLocationWhenInUse(bool startService = true)
        {
            RequestLocationPermission(startService);
        }

        /// <summary>
        /// Maps the boolean check to only two states, so Denied is never returned.
        /// </summary>
        public BluetoothStateApp NeedsBluetoothPermission()
        {
            return CheckBluetoothPermission() ? BluetoothStateApp.Authorized : BluetoothStateApp.NotDetermined;
        }

        /// <summary>
        /// The location event hooks serve the iOS walkthrough and have no Android behaviour.
        /// </summary>
        public void AddLocationEvent(WalkthroughiOSViewModel vm)
        {

        }

        public void RemoveLocationEvent(WalkthroughiOSViewModel vm)
        {

        }
    }
}
