using Android.App;
using Android.Content;
using DormeLia.BLL_Track;
using DormeLia.Common.Model;

namespace DormeLia.BLL_Android.Receiver
{
    /// <summary>
    /// After an app update (MY_PACKAGE_REPLACED) or a restart the services are started again, as
    /// RestartReceiver does. MainActivity registers it for both broadcasts.
    /// </summary>
    [BroadcastReceiver(Exported = true)]
    public class AppUpdateReceiver : BroadcastReceiver
    {
        public override async void OnReceive(Context context, Intent intent)
        {
            TrackingStarter.ApplicationContex = context;
            TrackingStarter.CheckDb();
            ErrorHandler.WriteErrorMessage($"Restart Services after {intent.Action}", AppMessagetype.Debug, "AppUpdateReceiver", "OnReceive");
            await TrackingStarter.StartServices(true, context);
        }
    }
}
