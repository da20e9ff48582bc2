/*
 * Contract for checking and requesting location, motion, Bluetooth, push and battery-optimizer
 * permissions, with Android and iOS variants told apart by member name. Most members are void
 * requests or state properties; only the motion requests and the async Android motion check return
 * Tasks to await. A WalkthroughiOSViewModel is handed in so it can be attached to and detached
 * from location events.
 */
using System;
using System.Threading.Tasks;
using DormeLia.Common;
using DormeLia.ViewModels;

namespace DormeLia.DependancyInterfaces
{
    public interface IPermissionChecker
    {
        LocationStateAndroid IsLocationPermissionGranted { get; }
        LocationStateAndroidDetail IsLocationPermissionGrantedDetail { get; }
        bool IsGeneralLocationSettingGranted { get; }
        /// <summary>
        /// The startService flag is true when a caller leaves it out.
        /// </summary>
        void RequestLocationPermission(bool startService = true);
        void RequestLocationPermissionAndroidBackground();
        void RequestLocationWhenInUse(bool startService = true);
        void CheckGeneralLocationSettings();
        void RequestGeneralLocationSettings();
        void RequestBluetooth();
        void DeterminePushState();
        BluetoothStateApp NeedsBluetoothPermission();
        PushStateApp PushState { get; }
        LocationStateiOS IsLocationPermissionGrantediOS { get; }
        void RegisterPushNotification();
        /// <summary>
        /// TrackingStarted has a setter as well as a getter, so callers can write it.
        /// </summary>
        bool TrackingStarted { get; set; }
        void OpenSettings();
        short ServiceMessage();
        bool IsHuaweistartCallable();
        void OpenHuaweiStartCallable();
        string GetAndroidManufacturer();
        LocationStateiOS IsMotionPermissionGrantediOS { get; }
        Task RequestMotionPermission();
        
        Task RequestMotionPermissionAndroid();
        /// <summary>
        /// The awaitable and synchronous forms both yield a LocationStateAndroid.
        /// </summary>
        Task<LocationStateAndroid> IsMotionPermissionGrantedAndroid();
        LocationStateAndroid IsMotionPermissionGranted();
        
        bool CheckBatteryOptimizer();
        BatteryOptimizerState BatteryOptimizerCurrentState();
        bool CheckBluetoothPermission();
        bool PreciseLocation();
        bool IsAutoResetActivated();
        void RequestAutoRequestDisable(String message);
        void AddLocationEvent(WalkthroughiOSViewModel vm);
        void RemoveLocationEvent(WalkthroughiOSViewModel vm);
        /// <summary>
        /// The returned SamsungOptimizer is the same type that OpenSamsungOptimizer takes.
        /// </summary>
        SamsungOptimizer IsSamsungOptimizerCallable();
        void OpenSamsungOptimizer(SamsungOptimizer samsungOptimizer);
    }
}
