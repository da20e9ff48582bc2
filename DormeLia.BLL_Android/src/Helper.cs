/*
 * Static Android helpers that read device state and send the user to system or vendor settings
 * screens. Each screen is opened by building an Intent and starting it from the activity tracked
 * by CrossCurrentActivity, so a current activity has to exist when these run. Battery optimization
 * is read through PowerManager on API 23 and later. The vendor methods come in pairs: an
 * IsCallable probe resolves the vendor activity through the PackageManager, and its result tells
 * the caller whether to call the open method and, for Samsung, which variant. Failures when
 * opening go to the debug log, and unexpected ones also go to Sentry.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Java.Lang;
using DormeLia.BLL_Track;
using DormeLia.Common;
using Plugin.CurrentActivity;
using Sentry;
using Debug = System.Diagnostics.Debug;

namespace DormeLia.BLL_Android
{
    public static class Helper
    {
        public static bool PRestart { get; set; } = true;

        public static DateTime FromUnixTime(long unixTime)
        {
            // The input is in milliseconds. Integer division drops the sub-second part and
            // truncates toward zero, so 1500 becomes 1 and -1500 becomes -1.
            var time = unixTime / 1000;
            DateTime dt;
            try
            {
                // Adds the seconds to the UTC epoch, then converts to local time. For example,
                // 86,400,000 ms gives 1970-01-02 00:00 UTC before conversion. AddSeconds throws
                // when the result leaves DateTime's range, and the catch then returns the current
                // local time instead.
                dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                dt = dt.AddSeconds(time);
                dt = dt.ToLocalTime();
            }
            catch
            {
                dt = DateTime.Now;
            }

            return dt;
        }


        // method to open the setting page of the app
        public static void OpenAppSettings()
        {
            var intent = new Intent();
            intent.SetAction(Settings.ActionApplicationDetailsSettings);

            // The "package:<name>" URI points the app details screen at this app's own package.
            // StartActivity here has no catch, so a failure reaches the caller.
            var uri = global::Android.Net.Uri.FromParts("package", CrossCurrentActivity.Current.Activity.PackageName, null);

            intent.SetData(uri);
            CrossCurrentActivity.Current.Activity.StartActivity(intent);
        }

        // get the hardware manufacturer
        public static string GetManufacturer()
        {
            return Build.Manufacturer;
        }


        // check the current state of the battery optimization
        public static bool CheckBatteryOptimizer(Android.Content.Context context)
        {

            // Returns false only on API 23 or later, when a power manager exists and the app is
            // not exempt; in that case it also opens the optimization settings list. Older
            // versions or a missing power manager count as true.
            var powerManager = context.GetSystemService(global::Android.Content.Context.PowerService) as PowerManager;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (powerManager != null)
                {
                    if (!powerManager.IsIgnoringBatteryOptimizations(context.PackageName))
                    {
                        AskIgnoreOptimization();
                        return false;
                    }
                }
            }

            return true;
        }

        // open the optimizer settings
        private static void AskIgnoreOptimization()
        {
            try
            {
                // The API 23 guard is repeated because the settings action only exists from that
                // level. A missing settings activity is only written to the debug log, while any
                // other exception is also sent to Sentry.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    var intent = new Intent();
                    intent.SetAction(Settings.ActionIgnoreBatteryOptimizationSettings);
                    
                    CrossCurrentActivity.Current.Activity.StartActivity(intent);
                }
            }
            catch (ActivityNotFoundException notFoundException)
            {
                Debug.WriteLine("ActivityNotFoundException: " + notFoundException.Message);
            }

            catch (System.Exception e)
            {
                SentrySdk.CaptureException(e);
                Debug.WriteLine(e);
            }
        }

        public static BatteryOptimizerState BatteryOptimizerCurrentState()
        {
            // Returns Optimized when the power manager reports the app as ignoring battery
            // optimizations, and NotOptimized otherwise. NotDefind covers API below 23, no
            // activity answering the settings action, no package manager, or no power manager.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                var intent = new Intent();
                // The action is only resolved here, never started. MatchDefaultOnly counts only
                // activities that accept implicit intents in the default category.
                intent.SetAction(Settings.ActionIgnoreBatteryOptimizationSettings);


                // check for intent support
                if (CrossCurrentActivity.Current.Activity.PackageManager !=
                    null && CrossCurrentActivity.Current.Activity.PackageManager.ResolveActivity(intent, PackageInfoFlags.MatchDefaultOnly) != null)
                {
                    var powerManager = CrossCurrentActivity.Current.AppContext.GetSystemService(global::Android.Content.Context.PowerService) as PowerManager;
                    
                    if (powerManager != null)
                    {
                        var result = powerManager.IsIgnoringBatteryOptimizations(CrossCurrentActivity.Current.AppContext.PackageName);
                        return result ? BatteryOptimizerState.Optimized : BatteryOptimizerState.NotOptimized;
                    }
                }
            }

            return BatteryOptimizerState.NotDefind;
        }

        // open the battery settings for the Samsung deviecs. the application to opan are "to optimize" and "not to optimize"
        public static void SamsungOpenBatteryOptimizer(SamsungOptimizer samsungOptimizer)
        {
            var intent = new Intent();

            // The value normally comes from SamsungOpenBatteryOptimizerIsCallable. Both variants
            // start the same activity class and differ only in the owning package; any other value
            // leaves the intent without a target component.
            switch (samsungOptimizer)
            {
                case SamsungOptimizer.SamsungNormal:
                    intent.SetComponent(
                        new ComponentName("com.samsung.android.sm", "com.samsung.android.sm.ui.battery.BatteryActivity"));
                    break;
                case SamsungOptimizer.SamsungMayIgnore:
                    intent.SetComponent(
                        new ComponentName("com.samsung.android.lool", "com.samsung.android.sm.ui.battery.BatteryActivity"));
                    break;
            }

            try
            {
                CrossCurrentActivity.Current.Activity.StartActivity(intent);
            }
            catch (ActivityNotFoundException notFoundException)
            {
                Debug.WriteLine("ActivityNotFoundException: " + notFoundException.Message);
            }
            catch (System.Exception e)
            {
                SentrySdk.CaptureException(e);
                Debug.WriteLine(e);
            }
        }

        public static SamsungOptimizer SamsungOpenBatteryOptimizerIsCallable()
        {
            var intent = new Intent();

            // The sm package is probed first, so a device that has both returns SamsungNormal. The
            // lool package is tried only if the first does not resolve. Undefined means neither
            // resolved or no package manager was available.
            intent.SetComponent(new ComponentName("com.samsung.android.sm", "com.samsung.android.sm.ui.battery.BatteryActivity"));

            // check for intent support
            if (CrossCurrentActivity.Current.Activity.PackageManager != null &&
                CrossCurrentActivity.Current.Activity.PackageManager.ResolveActivity(intent, PackageInfoFlags.MatchDefaultOnly) != null)
            {
                return SamsungOptimizer.SamsungNormal;
            }

            intent.SetComponent(new ComponentName("com.samsung.android.lool", "com.samsung.android.sm.ui.battery.BatteryActivity"));
            // check for intent support
            if (CrossCurrentActivity.Current.Activity.PackageManager != null &&
                CrossCurrentActivity.Current.Activity.PackageManager.ResolveActivity(intent, PackageInfoFlags.MatchDefaultOnly) != null)
            {
                return SamsungOptimizer.SamsungMayIgnore;
            }

            return SamsungOptimizer.Undefined;
        }

        // open the start manager for the huawei devices
        public static void HuaweiOpenStartOptimizer()
        {
            var intent = new Intent();
            // Targets the startup app control screen by explicit class name; whether it exists can
            // be checked first with HuaweiOpenStartOptimizerisCallable.
            intent.SetClassName("com.huawei.systemmanager", "com.huawei.systemmanager.appcontrol.activity.StartupAppControlActivity");

            try
            {
                CrossCurrentActivity.Current.Activity.StartActivity(intent);
            }
            catch (ActivityNotFoundException notFoundException)
            {
                Debug.WriteLine("ActivityNotFoundException: " + notFoundException.Message);
            }

            catch (System.Exception e)
            {
                SentrySdk.CaptureException(e);
                Debug.WriteLine(e);
            }
        }

        public static bool HuaweiOpenStartOptimizerisCallable()
        {
            // From API 28 (P) on, this returns false without probing, so the screen is offered
            // only on older versions where the activity resolves.
            if (Build.VERSION.SdkInt < BuildVersionCodes.P)
            {
                var intent = new Intent();
                intent.SetClassName("com.huawei.systemmanager",
                    "com.huawei.systemmanager.appcontrol.activity.StartupAppControlActivity");

                // check for intent support
                if (CrossCurrentActivity.Current.Activity.PackageManager !=
                    null &&
                    CrossCurrentActivity.Current.Activity.PackageManager.ResolveActivity(intent,
                        PackageInfoFlags.MatchDefaultOnly) != null)
                {
                    return true;
                }

                return false;
            }

            return false;
        }
    }
}
