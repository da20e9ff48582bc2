using Android.App;
using Android.Content;
using DormeLia.BLL_Track;
using DormeLia.Common.Model;

namespace DormeLia.BLL_Android.Receiver
{
    /// <summary>
    /// Handles a tap on the tracking service's notification: the app is opened, and tracking is
    /// started again if the service is no longer running.
    /// </summary>
    [BroadcastReceiver(Exported = false)]
    public class ForegroundNotificationReceiver : BroadcastReceiver
    {
        public override async void OnReceive(Context context, Intent intent)
        {
            ErrorHandler.WriteErrorMessage("Foreground notification tapped", AppMessagetype.Debug, "ForegroundNotificationReceiver", "OnReceive");
            var launchIntent = context.PackageManager.GetLaunchIntentForPackage(context.PackageName);
            if (launchIntent != null)
            {
                launchIntent.AddFlags(ActivityFlags.NewTask);
                context.StartActivity(launchIntent);
            }
            if (!TrackingService.IsServiceRunning)
            {
                await TrackingStarter.StartServices(true, context);
            }
        }
    }
}
