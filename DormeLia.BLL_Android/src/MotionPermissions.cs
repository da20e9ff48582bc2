/*
 * Reads and requests the activity recognition permission and classifies its state as a
 * LocationStateAndroid. Before API 29 (Q) the permission is not requested at runtime, so those
 * versions, like a granted permission, report BackgroundLocationIfNeeded. A permanent denial
 * cannot be read directly. RequestMotionActivity stores in the database that a request was made,
 * and IsNeverAskAgainChecked treats a missing permission, that stored flag and no rationale to
 * show as denied. Without the flag, a permission never asked also shows no rationale and would
 * look denied, which is why the request is recorded.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using Android.Gms.Tasks;
using DormeLia.BLL_Track;
using DormeLia.Common;
using Exception = Java.Lang.Exception;
using Object = Java.Lang.Object;
using Task = System.Threading.Tasks.Task;

namespace DormeLia.BLL_Android
{
    public class MotionPermissions : FragmentActivity, IOnSuccessListener, IOnFailureListener
    {
        private const string Tag = "MotionPermission";

        
        private static readonly string[] Activitypermissions = new string[]
        {
            Android.Manifest.Permission.ActivityRecognition
        };

        private static readonly string _activityPermission = Android.Manifest.Permission.ActivityRecognition;
        /// <summary>
        /// Request code passed to RequestPermissions and matched again in
        /// OnRequestPermissionsResult.
        /// </summary>
        public int RequestActivityId { get; } = 20;

        public void OnSuccess(Object result)
        {
        }

        public void OnFailure(Exception e)
        {
        }
        public async System.Threading.Tasks.Task<LocationStateAndroid> CheckMotionPermission(Android.App.Activity activity)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
            {
                return LocationStateAndroid.BackgroundLocationIfNeeded;
            }

            if (ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.ActivityRecognition) ==
                Permission.Granted)
            {
                return LocationStateAndroid.BackgroundLocationIfNeeded;
            }

            // The permission is not granted here: Denied if the user is judged to have blocked
            // further prompts, otherwise NotAsked.
            if (await IsNeverAskAgainChecked(activity))
                return LocationStateAndroid.Denied;
            return LocationStateAndroid.NotAsked;

            
        }

        /// <summary>
        /// This overload has no activity and cannot check the rationale, so any non-granted state
        /// on API 29 or later is reported as NotAsked, never Denied.
        /// </summary>
        public static LocationStateAndroid CheckMotionPermission(Android.Content.Context context)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
            {
                return LocationStateAndroid.BackgroundLocationIfNeeded;
            }

            if (ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.ActivityRecognition) ==
                Permission.Granted)
            {
                return LocationStateAndroid.BackgroundLocationIfNeeded;
            }

            return LocationStateAndroid.NotAsked;

            
        }

        public async Task RequestMotionActivity(Android.App.Activity activity)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
            {
                return;
            }

            // RequestPermissions returns at once while the system dialog is shown, so the flag is
            // saved when the prompt is issued, not after the user answers.
            ActivityCompat.RequestPermissions(activity, Activitypermissions, RequestActivityId);
            //save that is asked

            await SaveMotionPermissionRequestInfo();
        }

        /// <summary>
        /// Checks if the user has checked "never ask for permissin again". Null or false indicates the button was not
        /// checked. A value of true indicates that the button was checked and the user has denied permission.
        /// </summary>
        /// <param name="activity">Current Activity</param>
        public static async System.Threading.Tasks.Task<bool> IsNeverAskAgainChecked(Android.App.Activity activity)
        {
            // if the permission is not granted

            if (ContextCompat.CheckSelfPermission(activity, _activityPermission) != Permission.Granted)
            {
                //check that  the permission is requested at least one time

                var result = await IsMotionPermissionAlreadyRequestedOnce();

                if (result)
                {
                    // After at least one request, no rationale means the system will not prompt
                    // again, so the permission counts as permanently denied.
                    var showRationale = ActivityCompat.ShouldShowRequestPermissionRationale(activity, _activityPermission);

                    // if not need request
                    // Deneid, beacause rejected twice
                    if (showRationale == false)
                        return true;
                }
            }

            return false;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {

            Log.Info(Tag, "onRequestPermissionResult");

            if (requestCode == RequestActivityId)
            {
                // An empty result array means the dialog was dismissed without an answer; grants
                // and denials are not handled here.
                if (grantResults.Length == 0)
                {
                    Log.Info(Tag, "User interaction was cancelled.");
                }
            }
        }

        private static async Task SaveMotionPermissionRequestInfo()
        {
            // Sets the flag on the stored AppJobInfo record and writes it back through
            // InsertOrReplaceAsync.
            var result = (await DbHandler.GetAppJobInfoAsync());

            if (result != null)
            {
                result.FirstMotionPermissionRequested = true;

                await DbHandler.InsertOrReplaceAsync<Common.Interface.IAppJobInfo>(result, true);
            }
            else
            {
                var myAppJobInfo = new Common.Model.AppJobInfo {FirstMotionPermissionRequested = true};
            }

        }
        private static async System.Threading.Tasks.Task<bool> IsMotionPermissionAlreadyRequestedOnce()
        {
            // A missing record counts as never requested.
            var result = (await DbHandler.GetAppJobInfoAsync());

            if (result != null)
            {
                if (result.FirstMotionPermissionRequested) return true;
            }

            return false;


        }
    }
}
