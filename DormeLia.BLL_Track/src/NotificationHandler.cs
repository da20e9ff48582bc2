/*
 * Handles push-notification events from the platform: a received message triggers a backend
 * sign-in with the current user, and a new registration token is recorded on the user's device
 * data and stored. Events are also written to the app's message log.
 */
using System;
using DormeLia.BLL_APIServices;
using DormeLia.Common.Interface;
using DormeLia.Common.Model;


namespace DormeLia.BLL_Track
{
    public class NotificationHandler
    {
        public static async void MessageReceived()
        {

            if (Login.AppUser != null)
            {
                // The reply is discarded, so AppUser is not changed here; the log line follows the
                // awaited call.
                await ApiDataHandler.LoginAsync(Login.AppUser);
            }

            ErrorHandler.WriteErrorMessage("Remote Notification - Received", AppMessagetype.Notification, nameof(NotificationHandler), nameof(MessageReceived));
        }

        public static async void Registered(string token)
        {
            try
            {
                // An empty token is ignored without any log entry.
                if (!String.IsNullOrEmpty(token))
                {
                    ErrorHandler.WriteErrorMessage($"Token:{token}", AppMessagetype.Notification, nameof(NotificationHandler), nameof(Registered));
                    if (Login.AppUser != null && Login.AppUser.UserDevice != null )
                    {
                        // Only a changed token is stored; the old one moves to PrevPushToken, so a
                        // repeat of the same token causes no write.
                        if (Login.AppUser.UserDevice.PushToken != token)
                        {
                            Login.AppUser.UserDevice.PrevPushToken = Login.AppUser.UserDevice.PushToken;
                            Login.AppUser.UserDevice.PushToken = token;
                            await DbHandler.AddUpdateUser(Login.AppUser);
                        }
                        
                    }
                }

            }
            catch (Exception e)
            {
                Sentry.SentrySdk.CaptureException(e);
                ErrorHandler.WriteErrorMessage(e.Message, AppMessagetype.Error, nameof(NotificationHandler), nameof(Registered));
            }
        }

        public static void UnRegistered()
        {
            ErrorHandler.WriteErrorMessage("Remote Notification - UnRegistered", AppMessagetype.Notification, nameof(NotificationHandler), nameof(UnRegistered));
        }

    }
}
