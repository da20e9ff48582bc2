using Android.App;
using Android.Content;
using DormeLia.BLL_Track;
using DormeLia.Common.Model;

namespace DormeLia.BLL_Android.Receiver
{
    /// <summary>
    /// Airplane mode switched: when it goes off, the network is back, so tracking is ensured and
    /// the data collected meanwhile is uploaded.
    /// </summary>
    [BroadcastReceiver(Exported = true)]
    public class AirplanModeReceiver : BroadcastReceiver
    {
        public override async void OnReceive(Context context, Intent intent)
        {
            // The "state" extra is true when airplane mode was switched on.
            bool airplaneModeOn = intent.GetBooleanExtra("state", false);
            ErrorHandler.WriteErrorMessage($"Airplane mode {(airplaneModeOn ? "on" : "off")}", AppMessagetype.Debug, "AirplanModeReceiver", "OnReceive");
            if (!airplaneModeOn)
            {
                TrackingStarter.ApplicationContex = context;
                await TrackingStarter.StartServices(true, context);
                await DataUploadHandlerAndroid.DataUploadAndroid(true);
            }
        }
    }
}
