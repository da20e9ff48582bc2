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
    /// Receives the activity transitions requested by ActivityRecognitionHandler (request code 3):
    /// each becomes a MotionActivity row, and an entered activity switches the location
    /// parameters through the TrackingService flags.
    /// </summary>
    [BroadcastReceiver(Exported = false)]
    public class ActivityChangeReceiver : BroadcastReceiver
    {
        public override async void OnReceive(Context context, Intent intent)
        {
            try
            {
                if (!ActivityTransitionResult.HasResult(intent))
                {
                    return;
                }
                TrackingStarter.ApplicationContex = context;
                TrackingStarter.CheckDb();
                if (Login.AppUser == null || Login.AppUser.Id == 0)
                    TrackingStarter.GetUser();
                ActivityUpdateReceiver.LastActivityUpdate = DateTime.Now;

                foreach (var transition in ActivityTransitionResult.ExtractResult(intent).TransitionEvents)
                {
                    var activity = ActivityUpdateReceiver.ToActivityType(transition.ActivityType);
                    bool enter = transition.TransitionType == ActivityTransition.ActivityTransitionEnter;
                    await DbHandler.InsertAsync(new MotionActivity
                    {
                        UserId = Login.AppUser?.Id ?? 0,
                        DeviceId = Login.AppUser?.UserDevice?.DeviceId ?? DormeLia.BLL_Track.Helper.GetDeviceId(),
                        ActivityDate = DateTime.Now,
                        ElapsedRealTimeNanos = transition.ElapsedRealTimeNanos,
                        Activity = activity,
                        Event = enter ? ActivityEvent.Start : ActivityEvent.Stop,
                        ActivityName = activity.ToString()
                    }, true);
                    if (enter)
                    {
                        await SetActivityAsync(activity);
                    }
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "ActivityChangeReceiver", "OnReceive");
            }
        }

        /// <summary>
        /// Sets the TrackingService flag of the activity, which applies its location parameters.
        /// The flags need the parameters, so the stored ones are loaded when none are held yet.
        /// </summary>
        internal static async System.Threading.Tasks.Task SetActivityAsync(ActivityType activity)
        {
            if (TrackingService.LocParameters == null)
            {
                TrackingService.LocParameters = await DbHandler.GetLocationParametersAsync();
            }
            switch (activity)
            {
                case ActivityType.Still:
                    TrackingService.IsStationary = true;
                    break;
                case ActivityType.InVehicle:
                    TrackingService.IsInVehicle = true;
                    break;
                case ActivityType.OnBicycle:
                    TrackingService.IsOnBicycle = true;
                    break;
                case ActivityType.OnFoot:
                case ActivityType.Walking:
                    TrackingService.IsOnFoot = true;
                    break;
                case ActivityType.Running:
                    TrackingService.IsRunning = true;
                    break;
            }
        }
    }
}
