/*
 * Receives Firebase Cloud Messaging pushes as an exported Android service and turns them into
 * local notifications or background work. OnMessageReceived checks the data payload first. A
 * "title" or "message" key shows a notification through Message. A "data" key starts the tracking
 * services and a data upload on background tasks, then returns before
 * NotificationHandler.MessageReceived runs. The notification payload is used only when the data
 * payload is empty. New registration tokens are logged and passed to
 * NotificationHandler.Registered, and exceptions in message handling are caught and reported to
 * Sentry and the error log.
 */
using Android.App;
using Firebase.Messaging;
using DormeLia.BLL_Android;
using DormeLia.BLL_Track;
using DormeLia.Common.Model;
using Sentry;
using System;
using System.Threading.Tasks;

namespace DormeLia.Droid
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseMessageReceiver : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";
        // Handles data messages first; the notification payload is used only when Data is empty.
        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                ErrorHandler.WriteErrorMessage("Notification Received", AppMessagetype.Info, "FirebaseMessageReceiver", "OnMessageReceived");

                // A data payload with none of the keys below shows nothing but still reaches
                // NotificationHandler.MessageReceived at the end.
                if (message.Data != null && message.Data.Count > 0)
                {
                    if (message.Data.ContainsKey("title"))
                    {
                        var title = message.Data["title"];
                        // The indexer needs a "body" key next to "title"; if it is absent, the
                        // exception goes to the catch block and no notification is shown.
                        var body = message.Data["body"];
                        if (!string.IsNullOrEmpty(title))
                        {
                            Message localMessage = new Message();
                            localMessage.SendLocalNotifiactionNormalChannel(title, body);
                        }
                    }
                    else if (message.Data.ContainsKey("message"))
                    {
                        // With only a "message" key, that one value is used as both the
                        // notification title and the body.
                        var title = message.Data["message"];
                        var body = message.Data["message"];
                        if (!string.IsNullOrEmpty(title))
                        {
                            Message localMessage = new Message();
                            localMessage.SendLocalNotifiactionNormalChannel(title, body);
                        }
                    }

                    // A "data" key marks a silent push. It can still follow a visible notification
                    // from the checks above, because the key checks are independent.
                    if (message.Data.ContainsKey("data"))
                    {
                        ErrorHandler.WriteErrorMessage("SilentNotification Received", AppMessagetype.Info, "FirebaseMessageReceiver", "OnMessageReceived");

                        // Fire-and-forget: the task is not awaited, and its exceptions are handed
                        // to LogExceptions rather than reaching the catch below.
                        BLL_Track.Helper.LogExceptions(Task.Run(async () => await TrackingStarter.StartServices(false, Application.Context)));
                        // An Id of 0 counts as no logged-in user, just like a null AppUser.
                        if (Login.AppUser == null || Login.AppUser.Id == 0)
                        {
                            TrackingStarter.GetUser();
                        }
                        BLL_Track.Helper.LogExceptions(Task.Run(async () => await DataUploadHandlerAndroid.DataUploadAndroid(true)));
                        // Returning here skips NotificationHandler.MessageReceived for silent
                        // pushes.
                        return;
                    }
                }
                else if (message.GetNotification() != null)
                {
                    var body = message.GetNotification().Body;
                    var title = message.GetNotification().Title;
                    Message localMessage = new Message();
                    // The title shown is the fixed app label, not the payload's Title.
                    localMessage.SendLocalNotifiactionNormalChannel("GARSATOR", body);
                }

                NotificationHandler.MessageReceived();
            }
            catch (Exception exception)
            {
                // Exceptions are reported and swallowed, so a malformed push never propagates out
                // of the service callback.
                SentrySdk.CaptureException(exception);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(exception), AppMessagetype.Error, "FirebaseMessageReceiver", "OnMessageReceived");
            }
        }


        // Called by Firebase when the device token changes; the token is logged, then forwarded
        // through SendRegistrationToServer.
        public override void OnNewToken(string token)
        {
            ErrorHandler.WriteErrorMessage("NewToken:" + token, AppMessagetype.Info, "FirebaseRegistrationService", "OnTokenRefresh");

            SendRegistrationToServer(token);
        }

        public void SendRegistrationToServer(string token)
        {
            NotificationHandler.Registered(token);
        }

    }
}
