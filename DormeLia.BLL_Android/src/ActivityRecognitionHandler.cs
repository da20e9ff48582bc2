/*
 * Registers with Google Play services activity recognition in one of two modes. The first sends
 * transition events for entering a vehicle, cycling, running, walking or being still to
 * ActivityChangeReceiver. The second sends periodic activity updates about once a minute to
 * ActivityUpdateReceiver. Both modes share one PendingIntent field, so each start method first
 * removes whatever registration that field holds and then builds its own. Request outcomes go to
 * the nested listeners, which send failures to Sentry and log success or cancellation; success
 * also stamps ActivityUpdateReceiver.LastActivityUpdate.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.Gms.Tasks;
using Android.OS;
using DormeLia.Common;
using DormeLia.Common.Model;
using DormeLia.BLL_Android.Receiver;
using DormeLia.BLL_Track;
using Sentry;

namespace DormeLia.BLL_Android
{
    public class ActivityRecognitionHandler
    {
        /// <summary>
        /// Holds the PendingIntent of whichever mode was started last; both stop methods remove
        /// registrations by this object.
        /// </summary>
        PendingIntent pendingIntent;
        ActivityRecognitionClient mActivityRecognitionClient;

        public ActivityRecognitionHandler(Android.Content.Context context)
        {
            // Created once per handler and reused by every start and stop call.
            mActivityRecognitionClient = new ActivityRecognitionClient(context);
        }

        /// <summary>
        /// Builds a broadcast intent for ActivityChangeReceiver and requests the transitions from
        /// InitActivityTransitions. Exceptions thrown during setup go to Sentry and the app log
        /// instead of propagating.
        /// </summary>
        public void StartActivityRecognition(Android.Content.Context context)
        {
            try
            {
                // Any earlier registration, of either kind, is removed first so the same intent is
                // not registered twice and no periodic updates are left behind.
                if (pendingIntent != null)
                {
                    StopActivityRecognition();
                    StopContiniousActivityRecognition();
                }

                Intent intent = new Intent(context, typeof(ActivityChangeReceiver));
                // From BuildVersionCodes.S onward a PendingIntent must declare its mutability;
                // Mutable lets the platform add the recognition result to the intent when it
                // fires. UpdateCurrent keeps one intent per request code and refreshes its extras.
                if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S)
                {
                    pendingIntent = PendingIntent.GetBroadcast(context, TransitionsReceiverId, intent, PendingIntentFlags.Mutable | PendingIntentFlags.UpdateCurrent);
                }
                else
                {
                    pendingIntent = PendingIntent.GetBroadcast(context, TransitionsReceiverId, intent, PendingIntentFlags.UpdateCurrent);
                }

                var request = new ActivityTransitionRequest(InitActivityTransitions());

                // Returns a Play services task. Its outcome arrives later through the three
                // listeners, not at this line.
                var task = mActivityRecognitionClient.RequestActivityTransitionUpdates(request, pendingIntent);
                task.AddOnSuccessListener(new OnSuccessListener());
                task.AddOnFailureListener(new OnFailureListener());
                task.AddOnCanceledListener(new OnCanceledListener());
            }
            catch (System.Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ex.Message, AppMessagetype.Error, "ActivityRecognitionHandler", "StartActivityRecognition");
            }
        }

        /// <summary>
        /// Removes transition updates tied to the current pendingIntent; exceptions are only sent
        /// to Sentry.
        /// </summary>
        public void StopActivityRecognition()
        {
            try
            {
                if (mActivityRecognitionClient != null)
                {
                    mActivityRecognitionClient.RemoveActivityTransitionUpdates(pendingIntent);
                }
            }
            catch (System.Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }

        /// <summary>
        /// Only Enter transitions are requested, for five activity types, so the receiver hears
        /// when an activity starts but not when it ends.
        /// </summary>
        private List<ActivityTransition> InitActivityTransitions()
        {
            List<ActivityTransition> list = new List<ActivityTransition>();

            list.Add(new ActivityTransition.Builder()
                .SetActivityType(DetectedActivity.InVehicle)
                .SetActivityTransition(ActivityTransition.ActivityTransitionEnter)
                .Build());
            list.Add(new ActivityTransition.Builder()
                .SetActivityType(DetectedActivity.OnBicycle)
                .SetActivityTransition(ActivityTransition.ActivityTransitionEnter)
                .Build());
            list.Add(new ActivityTransition.Builder()
                .SetActivityType(DetectedActivity.Running)
                .SetActivityTransition(ActivityTransition.ActivityTransitionEnter)
                .Build());
            list.Add(new ActivityTransition.Builder()
                .SetActivityType(DetectedActivity.Walking)
                .SetActivityTransition(ActivityTransition.ActivityTransitionEnter)
                .Build());
            list.Add(new ActivityTransition.Builder()
                .SetActivityType(DetectedActivity.Still)
                .SetActivityTransition(ActivityTransition.ActivityTransitionEnter)
                .Build());

            return list;
        }

        /// <summary>
        /// Request code for the transition intent. It differs from ActivityUpdateReceiverId (33),
        /// so the two broadcasts stay separate PendingIntents.
        /// </summary>
        const int TransitionsReceiverId = 3;

        /// <summary>
        /// In this mode ActivityUpdateReceiver is sent activity results at a fixed interval rather
        /// than only on transitions.
        /// </summary>
        public void StartContiniousActivityRecognition(Android.Content.Context context)
        {
            try
            {
                ErrorHandler.WriteErrorMessage($"StartContiniousActivityRecognition {DateTime.Now}", AppMessagetype.Debug, "ActivityRecognitionHandler", "StartContiniousActivityRecognition");

                // Cleared so that an activity left from an earlier registration is not read as
                // current before the first new update arrives.
                ActivityUpdateReceiver.CurrentActivity = null;
                if (pendingIntent != null)
                {
                    // Stops both kinds, so a transition registration held in the same field is
                    // removed before the field is replaced.
                    StopActivityRecognition();
                    StopContiniousActivityRecognition();
                }

                Intent intent = new Intent(context, typeof(ActivityUpdateReceiver));
                if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S)
                {
                    pendingIntent = PendingIntent.GetBroadcast(context, ActivityUpdateReceiverId, intent, PendingIntentFlags.Mutable | PendingIntentFlags.UpdateCurrent);
                }
                else
                {
                    pendingIntent = PendingIntent.GetBroadcast(context, ActivityUpdateReceiverId, intent, PendingIntentFlags.UpdateCurrent);
                }

                // The interval is in milliseconds: 60 * 1000 = 60000, one minute.
                var task = mActivityRecognitionClient.RequestActivityUpdates(60 * 1000, pendingIntent);
                task.AddOnSuccessListener(new OnSuccessListener());
                task.AddOnFailureListener(new OnFailureListener());
                task.AddOnCanceledListener(new OnCanceledListener());
            }
            catch (System.Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ex.Message, AppMessagetype.Error, "ActivityRecognitionHandler", "StartActivityRecognition");
            }
        }

        /// <summary>
        /// Removes periodic updates for the current pendingIntent. The returned task is not
        /// awaited, so the catch only sees exceptions thrown while starting the call.
        /// </summary>
        public void StopContiniousActivityRecognition()
        {
            try
            {
                if (mActivityRecognitionClient != null)
                {
                    mActivityRecognitionClient.RemoveActivityUpdatesAsync(pendingIntent);
                }
            }
            catch (System.Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }

        const int ActivityUpdateReceiverId = 33;

        /// <summary>
        /// Deriving from Java.Lang.Object lets instances be passed to Play services as Java
        /// listeners. Failures are sent to Sentry with no app-log entry.
        /// </summary>
        public class OnFailureListener : Java.Lang.Object, IOnFailureListener
        {
            public void OnFailure(Java.Lang.Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        public class OnSuccessListener : Java.Lang.Object, IOnSuccessListener
        {
            public void OnSuccess(Java.Lang.Object result)
            {
                // The same listener type is attached to both requests, so this time marks the
                // latest successful registration of either mode, not the latest received activity.
                ActivityUpdateReceiver.LastActivityUpdate = DateTime.Now;
                ErrorHandler.WriteErrorMessage("ActivityRecognition Success", AppMessagetype.Error, "ActivityRecognitionHandler", "OnSuccess");
            }
        }

        /// <summary>
        /// Logs at Alert level and changes no state.
        /// </summary>
        public class OnCanceledListener : Java.Lang.Object, IOnCanceledListener
        {
            public void OnCanceled()
            {
                ErrorHandler.WriteErrorMessage("ActivityRecognition Canceled", AppMessagetype.Alert, "ActivityRecognitionHandler", "OnCanceled");
            }
        }
    }
}
