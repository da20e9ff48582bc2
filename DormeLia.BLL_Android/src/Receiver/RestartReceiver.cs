/*
 * Restarts tracking after the device finishes booting. It stores the context for TrackingStarter,
 * checks the database, logs a debug entry and then starts the services with true as the first
 * argument.
 */
using Android.App;
using Android.Content;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.Common.Model;

namespace DormeLia.BLL_Android.Receiver
{
    [BroadcastReceiver(Exported = true)]
    [IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED" })]
    public class RestartReceiver : BroadcastReceiver
    {
        public override async void OnReceive(Context context, Intent intent)
        {
            TrackingStarter.ApplicationContex = context;
            TrackingStarter.CheckDb();
            ErrorHandler.WriteErrorMessage($"Restart Services ", AppMessagetype.Debug, "RestartReceiver", "OnReceive");
            await TrackingStarter.StartServices(true, context);
        }
    }
}
