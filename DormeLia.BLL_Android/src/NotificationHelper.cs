/*
 * Builds and posts the app's notifications through a ContextWrapper around the given context. On
 * API 26 or later the constructor registers two channels: "default" for ordinary messages and
 * "service" for the foreground service notification. Channel creation therefore happens before any
 * notification can be posted through an instance. SendNotification posts a message on the default
 * channel that reopens the app's launch activity when tapped, while
 * BuildNotificationForForegroundService only returns a notification for the tracking service to
 * hand to the system. Both notification managers are fetched lazily and cached.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Text;

using DormeLia.BLL_Track;
using DormeLia.Common.Resources;
using Plugin.CurrentActivity;
using Uri = Android.Net.Uri;

namespace DormeLia.BLL_Android
{
    public class NotificationHelper : ContextWrapper 
    {
        /// <summary>
        /// Primary notification channel for the GARSATOR app
        /// </summary>
        public const string PrimaryChannel = "ch.torvonix.garsator.default";

        /// <summary>
        /// Secondary notification channel for the GARSATOR app
        /// </summary>
        public const string SecondaryChannel = "ch.torvonix.garsator.second";

        /// <summary>
        /// Service channel for th GARSATOR Service
        /// </summary>

        public static readonly string _serviceChannelString = "service";
        /// <summary>
        /// Used as both the channel id and the visible name of the ordinary message channel; the
        /// service channel uses _serviceChannelString the same way.
        /// </summary>
        private readonly string _defaultChannelString = "default";


        private NotificationManagerCompat _compatmanager;


        private NotificationManager _manager;

        private NotificationManagerCompat CompatManager
        {
            get
            {
                if (_compatmanager == null)
                {
                    // Cached on first access, from the wrapped context's application context.
                    _compatmanager = NotificationManagerCompat.From(ApplicationContext);

                }

                return _compatmanager;
            }
        }

        private int SmallIcon => Resource.Drawable.ic_notification;

        private NotificationManager Manager
        {
            get
            {
                // Cached on first access, from the global application context rather than the
                // wrapped one.
                if (_manager == null)
                    _manager = Android.App.Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;

                return _manager;
            }
        }

        public NotificationHelper(Context context) : base(context)
        {
            CreateNotificationChannel();
        }

        public void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // Create the default NotificationChannel

                var defaultImportance = NotificationImportance.High;

                // High importance lets messages appear as heads-up notifications; the channel also
                // gets vibration and a light color.
                var defaultChannel = new NotificationChannel(
                    _defaultChannelString, _defaultChannelString, defaultImportance)
                {
                    LightColor = Color.ParseColor("#6092BB")
                };
                defaultChannel.EnableVibration(true);
                Manager.CreateNotificationChannel(defaultChannel);

                // Create the foreground service channel

                var serviceImportance = NotificationImportance.Default;

                var serviceChannel = new NotificationChannel(
                    _serviceChannelString, _serviceChannelString, serviceImportance);
                // Passing null for the sound makes the service channel silent, so the persistent
                // notification plays no sound.
                serviceChannel.SetSound(null, null);
                Manager.CreateNotificationChannel(serviceChannel);
            }
        }

        public void SendNotification(string title, string body, int id)
        {
            // Nothing is posted when there is no package manager or the app has no launch intent.
            var packageManager = PackageManager;

            if (packageManager != null)
            {
                var intent = packageManager.GetLaunchIntentForPackage(PackageName);

                if (intent != null)
                {
                    // ClearTop brings an existing instance of the launch activity to the front
                    // instead of stacking a new one above it.
                    intent.AddFlags(ActivityFlags.ClearTop);

                    PendingIntent contentIntent = null;
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
                    {
                        // Request code 106 with UpdateCurrent shares one PendingIntent across all
                        // notifications; API 31 and above need the Immutable flag.
                        contentIntent = PendingIntent.GetActivity(this, 106, intent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);
                    }
                    else
                    {
                        contentIntent = PendingIntent.GetActivity(this, 106, intent, PendingIntentFlags.UpdateCurrent);
                    }

                    if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    {
                        var notification = new NotificationCompat.Builder(ApplicationContext, _defaultChannelString)
                            .SetStyle(new NotificationCompat.BigTextStyle().BigText(body))
                            .SetContentTitle(title)
                            .SetSmallIcon(SmallIcon)
                            .SetAutoCancel(true)
                            .SetNumber(1)
                            .SetContentIntent(contentIntent);

                        // Posting with an id that is already showing replaces that notification.
                        Manager.Notify(id, notification.Build());
                    }
                    else
                    {
                        // Before API 26 the channel id is ignored, so priority is set on the
                        // builder instead, and the notification is posted through the compat
                        // manager.
                        var notification = new NotificationCompat.Builder(ApplicationContext, _defaultChannelString)
                            .SetStyle(new AndroidX.Core.App.NotificationCompat.BigTextStyle().BigText(body))
                            .SetContentTitle(title)
                            .SetSmallIcon(Resource.Drawable.ic_notification)
                            .SetAutoCancel(true)
                            .SetStyle(new NotificationCompat.BigTextStyle().BigText(body))
                            .SetPriority(NotificationCompat.PriorityDefault)
                            .SetNumber(1)
                            .SetContentIntent(contentIntent);

                        CompatManager.Notify(id, notification.Build());

                    }

                }
            }
        }

        public static bool IsNotificationChannelEnabled()
        {
            // Reports whether notifications are enabled for the whole app; it does not look at any
            // single channel.
            return (NotificationManagerCompat.From(CrossCurrentActivity.Current.AppContext).AreNotificationsEnabled());
        }

        public bool IsPlayServicesAvailable()
        {
            // Any result other than Success, including ones the user could resolve, returns false
            // after a debug log entry.
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(CrossCurrentActivity.Current.AppContext);
            if (resultCode != ConnectionResult.Success)
            {
                ErrorHandler.WriteErrorMessage("GoogleApiAvailability false", DormeLia.Common.Model.AppMessagetype.DEBUG, "NotificationHelper","IsPlayServicesAvailable");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the notification needed for the <see cref="TrackingService"/> to keep the 
        /// service alive once it is running in the forground on Android. On Api level >= 26 a notification
        /// channel is in place to use "higher" notfication priority. For the lower level API's
        /// the notification channel is the current "normal" notification channel with normal priority.
        /// </summary>
        public Notification BuildNotificationForForegroundService(Context context, PendingIntent intent)
        {
            // API 26 or later uses the framework builder on the silent service channel, with
            // title, text and expanded text.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                return new Notification.Builder(this, _serviceChannelString)
                    .SetContentTitle(AppResourcesLib.ServiceMessageTitle)
                    .SetContentText(AppResourcesLib.ServiceMessage)
                    .SetSmallIcon(Resource.Drawable.ic_notification)
                    .SetColor(Color.ParseColor("#6092BB"))
                    .SetContentIntent(intent)
                    .SetStyle(new Notification.BigTextStyle().BigText(AppResourcesLib.ServiceMessage))
                    .Build();
            }

            // Older versions use the compat builder, which shows the service message as the title
            // and sets no content text.
            return new NotificationCompat.Builder(context, _serviceChannelString)
                .SetContentTitle(AppResourcesLib.ServiceMessage)
                .SetSmallIcon(Resource.Drawable.ic_notification)
                .SetColor(Color.ParseColor("#6092BB"))
                .SetContentIntent(intent)
                .Build();
        }
    }
}
