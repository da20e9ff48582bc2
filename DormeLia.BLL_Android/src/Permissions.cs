/*
 * Checks, requests and interprets Android location permissions and device location settings for
 * the app. The static helpers test fine and background location, send requests with codes 34 and
 * 51, and RequestPermissionsResult must be called with the activity's permission callback to act
 * on those codes. On Android R and later, fine location is requested first; once it is granted,
 * RequestPermissionsResult starts a separate background request behind a message.
 * RequestGeneralLocation asks Play services whether the device settings suit a high-accuracy
 * request, and this class, as the success and failure listener, records the outcome in the shared
 * static LocationSettingsResult. Smaller helpers report provider status and open the auto-reset
 * settings screen.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Gms.Tasks;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using DormeLia.Common;
using DormeLia.Common.Model;
using DormeLia.Common.Resources;
using Plugin.CurrentActivity;
using Sentry;
using System;


namespace DormeLia.BLL_Android
{
    /// <summary>
    /// Keeps every member through linking, since members such as the listener callbacks are reached
    /// from Java and not from managed code.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class Permissions : FragmentActivity, IOnSuccessListener, IOnFailureListener
    {
        const string Tag = "Permission";

        public enum CheckLocationSettingsState
        {
            Unkown,
            CheckRunning,
            ResolutionRequired,
            Success
        }

        /// <summary>
        /// Process-wide state read outside this class; here it becomes Success after a granted
        /// permission result and ResolutionRequired when settings cannot be changed, and otherwise
        /// keeps its previous value.
        /// </summary>
        public static CheckLocationSettingsState LocationSettingsResult { get; set; } = CheckLocationSettingsState.Unkown;
        /// <summary>
        /// Request code that RequestPermissionsResult matches, together with
        /// RequestBackgroundLocationId, to decide whether a callback belongs to this class.
        /// </summary>
        public static int RequestLocationId { get; } = 34;
        /// <summary>
        /// Passed to StartResolutionForResult, so the settings dialog's outcome returns to the
        /// current activity's activity-result callback under this code.
        /// </summary>
        protected const int RequestCheckSettings = 1;

        /// <summary>
        /// Requested together only below Android R, where fine and background location may be asked
        /// for in one dialog.
        /// </summary>
        static readonly string[] _permissions =
        {
        Manifest.Permission.AccessFineLocation,
        Manifest.Permission.AccessBackgroundLocation
         };

        /// <summary>
        /// Used from Android R on, where background location has to be requested separately after
        /// the foreground permission is granted.
        /// </summary>
        static readonly string[] _locationpermissions =
        {
        Manifest.Permission.AccessFineLocation,
         };



        public static int RequestBackgroundLocationId { get; } = 51;

        /// <summary>
        /// Used on its own by both background request helpers, with RequestBackgroundLocationId.
        /// </summary>
        static readonly string[] _backgroundpermissions =
        {
         Manifest.Permission.AccessBackgroundLocation
    };

        private const string _permission = Manifest.Permission.AccessFineLocation;
        private const string _backgroundpermission = Manifest.Permission.AccessBackgroundLocation;

        protected override void OnResume()
        {
            base.OnResume();
        }


        /// <summary>
        /// Returns the first missing permission: fine location is checked first, then background
        /// location only on Q and later. For example, on API 28 with fine granted the result is
        /// AllPermissionsGranted, while on API 30 with fine granted and background denied it is
        /// NoBackgroundPermission.
        /// </summary>
        public static LocationStateAndroidDetail CheckPermissions(Context context)
        {
            if (ContextCompat.CheckSelfPermission(context, _permission) !=
                Android.Content.PM.Permission.Granted)
            {
                return LocationStateAndroidDetail.NoLocationPermission;
            }

            if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Q)
            {
                if (ContextCompat.CheckSelfPermission(context, _backgroundpermission) != Android.Content.PM.Permission.Granted)
                {
                    return LocationStateAndroidDetail.NoBackgroundPermission;
                }
                return LocationStateAndroidDetail.AllPermissionsGranted;
            }
            return LocationStateAndroidDetail.AllPermissionsGranted;
        }

        /// <summary>
        /// Both branches send the same request under RequestLocationId; the rationale flag only
        /// decides whether the info line is logged, and no rationale UI is shown here.
        /// </summary>
        public void RequestPermissions(Activity activity)
        {
            bool showRationale = ActivityCompat.ShouldShowRequestPermissionRationale(activity, _permission);

            if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Q)
            {
                ActivityCompat.ShouldShowRequestPermissionRationale(activity, _backgroundpermission);
            }

            if (showRationale)
            {
                // From R on only fine location is requested here; the background step follows from
                // RequestPermissionsResult after this grant arrives.
                if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.R)
                {
                    ActivityCompat.RequestPermissions(activity, _locationpermissions, RequestLocationId);
                }
                else
                {
                    ActivityCompat.RequestPermissions(activity, _permissions, RequestLocationId);
                }
            }
            else
            {
                Android.Util.Log.Info(Tag, "Requesting permission");

                if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.R)
                {
                    ActivityCompat.RequestPermissions(activity, _locationpermissions, RequestLocationId);
                }
                else
                {
                    ActivityCompat.RequestPermissions(activity, _permissions, RequestLocationId);
                }
            }
        }




        /// <summary>
        /// Returns at once if background location is already granted; otherwise the request is sent
        /// only when the user taps OK on the explanatory message.
        /// </summary>
        public static void RequestPermissionForBackgroundLocation(Activity activity)
        {
            if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(activity, _backgroundpermission) == Android.Content.PM.Permission.Granted)
            {
                return;
            }


            Message.ShowHTMLOkButtonMessage(activity, AppResourcesLib.LocationBackgroundSettingsHeader, AppResourcesLib.LocationBackgroundSettingsText, () =>
            {
                ActivityCompat.RequestPermissions(activity, _backgroundpermissions, RequestBackgroundLocationId);
            });
        }

        /// <summary>
        /// Request permissions without a message
        /// </summary>
        /// <param name="activity"></param>
        public static void RequestPermissionForBackgroundLocationWithoutMessage(Activity activity)
        {
            if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(activity, _backgroundpermission) == Android.Content.PM.Permission.Granted)
            {
                return;
            }

            ActivityCompat.RequestPermissions(activity, _backgroundpermissions, RequestBackgroundLocationId);
            return;
        }


        /// <summary>
        /// Ignores every request code other than 34 and 51. An empty grantResults array means the
        /// dialog was interrupted and nothing changes. Success needs the first result granted and
        /// either a pre-Q device, a single result, or a granted second result: on API 29 a combined
        /// request answered [Granted, Denied] falls to the settings message, while on API 30 the
        /// fine-only request answered [Granted] succeeds and chains the background request.
        /// </summary>
        public static void RequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults, Activity activity)
        {
            Android.Util.Log.Info(Tag, "onRequestPermissionResult");

            if (requestCode == RequestLocationId || requestCode == RequestBackgroundLocationId)
            {
                if (grantResults.Length == 0)
                {
                    Android.Util.Log.Info(Tag, "User interaction was cancelled.");
                }
                else if (grantResults[0] == Android.Content.PM.Permission.Granted
                    && (global::Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.Q || grantResults.Length == 1 || grantResults[1] == Android.Content.PM.Permission.Granted))
                {
                    LocationSettingsResult = CheckLocationSettingsState.Success;
                    if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.R)
                    {
                        // The background request's own callback also arrives here under code 51
                        // with one result; if it was granted, this call returns early, so the
                        // chain ends.
                        Permissions.RequestPermissionForBackgroundLocation(activity);
                    }
                }
                else
                {
                    // Android 12L (SV2) and later get the 12L wording, while R up to 31 gets the
                    // Android 11 text and older versions the base text.
                    if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.SV2)
                    {
                        Message.ShowHTMLOkButtonMessage(CrossCurrentActivity.Current.Activity, AppResourcesLib.LocationSettingsHeader9, AppResourcesLib.LocationSettingsText12, () =>
                        {
                            Helper.OpenAppSettings();
                        });
                    }
                    else if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.R)
                    {

                        Message.ShowHTMLOkButtonMessage(CrossCurrentActivity.Current.Activity, AppResourcesLib.LocationSettingsHeader9, AppResourcesLib.LocationSettingsText9, () =>
                        {
                            Helper.OpenAppSettings();
                        });
                    }
                    else
                    {

                        Message.ShowHTMLOkButtonMessage(CrossCurrentActivity.Current.Activity, AppResourcesLib.LocationSettingsHeader, AppResourcesLib.LocationSettingsText, () =>
                        {
                            Helper.OpenAppSettings();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when both the GPS and the network provider are enabled; a null
        /// location manager counts as disabled. Exceptions from the provider checks are sent to
        /// Sentry, written to the console and rethrown.
        /// </summary>
        public static bool IsLocationServicesAvailable()
        {
            var locationManager = (LocationManager)CrossCurrentActivity.Current.AppContext.GetSystemService(Context.LocationService);
            try
            {
                bool gps_enabled = locationManager != null && locationManager.IsProviderEnabled(LocationManager.GpsProvider);
                bool network_enabled = locationManager != null && locationManager.IsProviderEnabled(LocationManager.NetworkProvider);
                if (!gps_enabled || !network_enabled)
                    return false;
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                System.Console.WriteLine(ex);
                throw;
            }

            return true;
        }


        /// <summary>
        /// Returns true only when fine location is granted, the device is on Q or later, background
        /// location is not granted and the system reports no rationale should be shown for it. For
        /// example, API 30 with fine granted, background denied and no rationale gives true, while
        /// a missing fine permission always gives false.
        /// </summary>
        public static bool IsNeverAskAgainChecked(Activity activity)
        {
            if (ContextCompat.CheckSelfPermission(activity, _permission) !=
                Android.Content.PM.Permission.Granted)
            {
                return false;
            }

            if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Q && ContextCompat.CheckSelfPermission(activity, _backgroundpermission) !=
                Android.Content.PM.Permission.Granted
                && !ActivityCompat.ShouldShowRequestPermissionRationale(activity, _backgroundpermission))
            {
                return true;
            }
            else
            {
                return false;

            }
        }



        /// <summary>
        /// Must be an instance call because this object is registered as the listener; the
        /// listeners are tied to the activity, so the outcome arrives in OnSuccess or OnFailure.
        /// Exceptions while building or starting the check go to Sentry and the app's error log and
        /// are not rethrown.
        /// </summary>
        public void RequestGeneralLocation(Activity activity)
        {
            try
            {
                SettingsClient client = LocationServices.GetSettingsClient(activity);
                LocationRequest request = LocationRequest.Create();
                // The interval, priority, wait time and displacement mirror the tracking service
                // so the settings check matches the requests that service will make.
                request.SetInterval(TrackingService.UpdateInterval);
                request.SetFastestInterval(TrackingService.FastestUpdateInterval);
                request.SetPriority(LocationRequest.PriorityHighAccuracy);
                request.SetMaxWaitTime(TrackingService.MaxWaitTime);
                request.SetSmallestDisplacement(TrackingService.SmallestDisplacement);
                var builder = new LocationSettingsRequest.Builder();
                builder.AddLocationRequest(request);
                LocationSettingsRequest locationSettingsRequest = builder.Build();
                client.CheckLocationSettings(locationSettingsRequest).AddOnSuccessListener(activity, this).AddOnFailureListener(activity, this);

            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                DormeLia.BLL_Track.ErrorHandler.WriteErrorMessage(BLL_Track.ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "LocationHandler", "OnCreate");
            }
        }



        public void OnSuccess(Java.Lang.Object result)
        {

        }

        public void OnFailure(Java.Lang.Exception exc)
        {
            // The cast assumes every failure from the settings client is an ApiException.
            ApiException ex = (ApiException)exc;
            switch (ex.StatusCode)
            {
                // The failure can be fixed by a system dialog, which is started on the current
                // activity; its result comes back with RequestCheckSettings, and a failure to send
                // the intent is ignored.
                case CommonStatusCodes.ResolutionRequired:
                    try
                    {
                        ((ResolvableApiException)exc).StartResolutionForResult(CrossCurrentActivity.Current.Activity, RequestCheckSettings);

                    }
                    catch (IntentSender.SendIntentException)
                    {

                    }
                    break;
                // No dialog can fix the settings, so only the shared state and an info log entry
                // record it; status codes other than these two leave everything unchanged.
                case LocationSettingsStatusCodes.SettingsChangeUnavailable:

                    LocationSettingsResult = CheckLocationSettingsState.ResolutionRequired;


                    BLL_Track.ErrorHandler.WriteErrorMessage("SettingsChangeUnavailable(Location settings are inadequate, and cannot be fixed here. Dialog not created.)", AppMessagetype.Info, "LocationHandler", "HandleResult");


                    break;
            }
        }

        /// <summary>
        /// Returns false on Android R and later and true on older versions, based only on the SDK
        /// level.
        /// </summary>
        public static bool IsAutoResetEnabled()
        {
            if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null or empty text falls back to the default popup text. After OK, the intent for the
        /// auto-revoke permissions screen is built with a package URI for the current activity's
        /// package and started from that activity, not from the activity argument.
        /// </summary>
        public static void OpenAutoReset(Activity activity, string? text)
        {

            if (string.IsNullOrEmpty(text))
            {
                text = AppResourcesLib.WalkthroughAutoResetPopup;
            }

            Message.ShowHTMLOkButtonMessage(activity, AppResourcesLib.WalkthroughHeaderAutoReset, text, () =>
            {
                Intent intent = new Intent("android.intent.action.AUTO_REVOKE_PERMISSIONS");
                Android.Net.Uri myAppSettings = Android.Net.Uri.FromParts("package", CrossCurrentActivity.Current.Activity.PackageName, null);
                intent.SetData(myAppSettings);
                CrossCurrentActivity.Current.Activity.StartActivity(intent);
              
            });
        }

    }
}
