/*
 * Turns each Play Services activity recognition broadcast into a stored MotionActivity row and
 * hands a changed activity to ActivityChangeReceiver.SetActivityAsync. The static
 * LastActivityUpdate and CurrentActivity carry state from one broadcast to the next. Before any
 * write, OnReceive makes sure the database and the user are loaded.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.Common.Model;
using Sentry;

namespace DormeLia.BLL_Android.Receiver
{
    /// <summary>
    /// Receives the periodic activity results (request code 33): each becomes a MotionActivity row
    /// with its confidence, and a changed activity switches the location parameters.
    /// </summary>
    [BroadcastReceiver(Exported = false)]
    public class ActivityUpdateReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Last time an activity result or a successful recognition request was seen.
        /// </summary>
        public static DateTime LastActivityUpdate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// The activity of the last result; null until the first result arrives.
        /// </summary>
        public static ActivityType? CurrentActivity { get; set; }

        public override async void OnReceive(Context context, Intent intent)
        {
            try
            {
                // A broadcast without a recognition result returns before anything changes, so
                // LastActivityUpdate keeps its old value.
                if (!ActivityRecognitionResult.HasResult(intent))
                {
                    return;
                }
                TrackingStarter.ApplicationContex = context;
                // DbHandler methods assume an initialised connection, so CheckDb runs before the
                // insert below.
                TrackingStarter.CheckDb();
                if (Login.AppUser == null || Login.AppUser.Id == 0)
                    TrackingStarter.GetUser();
                LastActivityUpdate = DateTime.Now;

                var result = ActivityRecognitionResult.ExtractResult(intent);
                var detected = result.MostProbableActivity;
                var activity = ToActivityType(detected.Type);
                // Confidence is 0 to 100: 80 gives High, 60 gives Medium, 49 gives Low. A failed
                // insert is logged, not thrown, because writeExceptionToDb is true, so the change
                // check below still runs.
                await DbHandler.InsertAsync(new MotionActivity
                {
                    UserId = Login.AppUser?.Id ?? 0,
                    DeviceId = Login.AppUser?.UserDevice?.DeviceId ?? DormeLia.BLL_Track.Helper.GetDeviceId(),
                    ActivityDate = Helper.FromUnixTime(result.Time),
                    ElapsedRealTimeNanos = result.ElapsedRealtimeMillis * 1000000,
                    Activity = activity,
                    Confidence = detected.Confidence >= 75 ? ActvityConfidence.High : detected.Confidence >= 50 ? ActvityConfidence.Medium : ActvityConfidence.Low,
                    ActivityName = activity.ToString()
                }, true);

                // CurrentActivity starts as null, so the first result always counts as a change.
                if (CurrentActivity != activity)
                {
                    // CurrentActivity is set before the await, so a later broadcast with the same
                    // activity does not call SetActivityAsync again.
                    CurrentActivity = activity;
                    await ActivityChangeReceiver.SetActivityAsync(activity);
                }
            }
            catch (Exception ex)
            {
                // OnReceive is async void, so an exception that escaped here could not be caught
                // by any caller.
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "ActivityUpdateReceiver", "OnReceive");
            }
        }

        /// <summary>
        /// Maps a Play Services DetectedActivity type to the app's ActivityType.
        /// </summary>
        internal static ActivityType ToActivityType(int detectedActivity)
        {
            switch (detectedActivity)
            {
                case DetectedActivity.InVehicle: return ActivityType.InVehicle;
                case DetectedActivity.OnBicycle: return ActivityType.OnBicycle;
                case DetectedActivity.OnFoot: return ActivityType.OnFoot;
                case DetectedActivity.Still: return ActivityType.Still;
                case DetectedActivity.Walking: return ActivityType.Walking;
                case DetectedActivity.Running: return ActivityType.Running;
                // Any other type, such as Tilting, maps to Unknown.
                default: return ActivityType.Unknown;
            }
        }
    }
}
