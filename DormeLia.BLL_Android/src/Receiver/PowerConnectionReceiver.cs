/*
 * Starts a data upload, passing true, whenever the device is plugged in or unplugged, after
 * writing a debug log entry. The receiver is exported so the system broadcasts for both power
 * events reach it.
 */
using Android.App;
using Android.Content;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.Common.Model;
using System;

namespace DormeLia.BLL_Android.Receiver
{
    [BroadcastReceiver(Exported = true)]
    [IntentFilter(new[] { "android.intent.action.ACTION_POWER_CONNECTED" })]
    [IntentFilter(new[] { "android.intent.action.ACTION_POWER_DISCONNECTED" })]
    public class PowerConnectionReceiver : BroadcastReceiver
    {
        public override async void OnReceive(Context context, Intent intent)
        {
            ErrorHandler.WriteErrorMessage("PowerConnect", AppMessagetype.Debug, "PowerConnectionReceiver", "OnReceive");
            await DataUploadHandlerAndroid.DataUploadAndroid(true);
        }
    }
}
