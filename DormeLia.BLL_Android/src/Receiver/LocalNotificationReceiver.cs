using Android.App;
using Android.Content;

namespace DormeLia.BLL_Android.Receiver
{
    /// <summary>
    /// Shows a notification planned by Message.SendLocalNotifiactionNormalChannel with a delay,
    /// from the "title" and "message" extras of the alarm.
    /// </summary>
    [BroadcastReceiver(Exported = false)]
    public class LocalNotificationReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var notificationHelper = new NotificationHelper(context);
            notificationHelper.SendNotification(intent.GetStringExtra("title"), intent.GetStringExtra("message"), 901);
        }
    }
}
