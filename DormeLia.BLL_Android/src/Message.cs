/*
 * Shows user-facing messages on Android: immediate or alarm-delayed local notifications, toasts,
 * and non-cancelable Ok or Yes/No dialogs. Immediate notifications go through a lazily created
 * NotificationHelper. Delayed ones are handed to AlarmManager as a broadcast for
 * LocalNotificationReceiver, carrying the title and message as extras. The dialogs run
 * caller-supplied actions from their button handlers and record any Ok or Yes press in the shared
 * static OkButtonPressed flag.
 */
using Android.Content;
using Android.OS;
using Android.Text;
using AndroidX.Core.Text;
using DormeLia.BLL_Track;
using Plugin.CurrentActivity;

namespace DormeLia.BLL_Android
{
    public class Message
    {
        /// <summary>
        /// Static and shared by all dialogs. It is only ever set to true in this class, so once any
        /// Ok or Yes button is pressed it stays true for the process.
        /// </summary>
        public static bool OkButtonPressed { get; private set; } = false;

        public NotificationHelper Nhelper { get; set; }

        /// <summary>
        /// Sends a local notification immadiatly with the
        /// configured channel.
        /// </summary>
        /// <param name="title">Title of the notification</param>
        /// <param name="message">Text of the notification</param>
        public void SendLocalNotifiactionNormalChannel(string title, string message)
        {
            // Created on first use with the application context; constructing it also registers
            // the notification channels.
            if (Nhelper == null)
                Nhelper = new NotificationHelper(global::Android.App.Application.Context);

            // The fixed id 901 means each immediate notification replaces the previous one if it
            // is still showing.
            Nhelper.SendNotification(title, message, 901);
        }

        /// <summary>
        /// Plans a local notification with the
        /// configured channel and the given delay.
        /// </summary>
        /// <param name="title">Title of the notification</param>
        /// <param name="message">Text of the notification</param>
        /// <param name="delayMinutes">Delay in minutes</param>
        public void SendLocalNotifiactionNormalChannel(string title, string message, int delayMinutes)
        {
            // The receiver reads the "message" and "title" extras when the alarm fires.
            var alarmIntent = new Intent(global::Android.App.Application.Context, typeof(Receiver.LocalNotificationReceiver));
            alarmIntent.PutExtra("message", message);
            alarmIntent.PutExtra("title", title);

            global::Android.App.PendingIntent intent = null;

            // Request code 103 with UpdateCurrent reuses one PendingIntent for every call, so a
            // newer call overwrites the extras. Because AlarmManager replaces an alarm set with an
            // equal PendingIntent, only the latest delayed notification stays scheduled. API 31
            // and above require an explicit mutability flag, hence Immutable.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                intent = global::Android.App.PendingIntent.GetBroadcast(global::Android.App.Application.Context, 103, alarmIntent, global::Android.App.PendingIntentFlags.Immutable | global::Android.App.PendingIntentFlags.UpdateCurrent);
            }
            else
            {
                intent = global::Android.App.PendingIntent.GetBroadcast(global::Android.App.Application.Context, 103, alarmIntent, global::Android.App.PendingIntentFlags.UpdateCurrent);
            }

            var alarmManager = (global::Android.App.AlarmManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.AlarmService);
            // The delay is measured on the elapsed-realtime clock, which keeps counting during
            // sleep: 5 minutes adds 5 * 60 * 1000 = 300,000 ms to the current value.
            var timeInMillis = global::Android.OS.SystemClock.ElapsedRealtime() + delayMinutes * 60 * 1000;
            if (alarmManager != null)
            {
                // The wakeup type wakes the device when the alarm is due; nothing is scheduled if
                // no alarm service is returned.
                alarmManager.Set(global::Android.App.AlarmType.ElapsedRealtimeWakeup, timeInMillis, intent);
            }
        }

        public static void ShowToast(string message)
        {
            Android.Widget.Toast.MakeText(CrossCurrentActivity.Current.Activity.ApplicationContext, message, Android.Widget.ToastLength.Long)?.Show();
        }

        public static void ShowOkButtonMessage(global::Android.App.Activity currentActivity, string title, string body)
        {
            var alertDiag = new global::Android.App.AlertDialog.Builder(currentActivity);
            alertDiag.SetTitle(title);
            // Not cancelable, so back or outside taps do not close it; only the Ok button does.
            alertDiag.SetCancelable(false);
            alertDiag.SetMessage(body);
            alertDiag.SetPositiveButton("Ok", (senderAlert, args) =>
            {
                OkButtonPressed = true;
                return;
            });

            global::Android.App.Dialog diag = alertDiag.Create();
            diag?.Show();
        }

        public static ISpanned SetHtml(string html)
        {
            // Legacy mode separates block-level elements with blank lines.
            return HtmlCompat.FromHtml(html, HtmlCompat.FromHtmlModeLegacy);
        }

        public static void ShowHTMLOkButtonMessage(global::Android.App.Activity currentActivity, string title, string body, System.Action method)
        {
            global::Android.App.AlertDialog.Builder alertDiag = new global::Android.App.AlertDialog.Builder(currentActivity);
            alertDiag.SetTitle(title);
            alertDiag.SetCancelable(false);
            // Legacy HTML mode; the body is rendered as formatted text.
            alertDiag.SetMessage(global::Android.Text.Html.FromHtml(body, global::Android.Text.FromHtmlOptions.ModeLegacy));
            alertDiag.SetPositiveButton("Ok", (senderAlert, args) =>
            {
                OkButtonPressed = true;
                // The flag is set before the callback runs, so the callback already sees it as
                // true.
                method();
                return;
            });

            global::Android.App.Dialog diag = alertDiag.Create();
            diag?.Show();
        }


        public static void ShowOkButtonMessage(global::Android.App.Activity currentActivity, string title, string body, System.Action method)
        {
            var alertDiag = new global::Android.App.AlertDialog.Builder(currentActivity);
            alertDiag.SetTitle(title);
            alertDiag.SetCancelable(false);
            alertDiag.SetMessage(body);
            alertDiag.SetPositiveButton("Ok", (senderAlert, args) =>
            {
                OkButtonPressed = true;
                method();
                return;
            });

            global::Android.App.Dialog diag = alertDiag.Create();
            diag?.Show();
        }

        public static void ShowYesNoButtonMessage(global::Android.App.Activity currentActivity, string title, string body, System.Action methodPositiv, System.Action methodnegativ)
        {
            var alertDiag = new global::Android.App.AlertDialog.Builder(currentActivity);
            alertDiag.SetTitle(title);
            alertDiag.SetCancelable(false);
            alertDiag.SetMessage(body);
            alertDiag.SetPositiveButton("Yes", (senderAlert, args) =>
            {
                OkButtonPressed = true;
                methodPositiv();
                return;
            });
            // Only Yes sets OkButtonPressed. The negative action may be null because it is invoked
            // with ?., while the positive one is called directly.
            alertDiag.SetNegativeButton("No", (senderAlert, args) =>
            {
                methodnegativ?.Invoke();
                return;
            });

            global::Android.App.Dialog diag = alertDiag.Create();
            diag?.Show();
        }
    }
}
