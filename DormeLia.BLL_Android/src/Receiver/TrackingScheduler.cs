/*
 * Job service that the system runs on a schedule to keep tracking alive. Unless AppStart is set,
 * it starts the tracking services on a background task, loads the user if needed and uploads data,
 * then renews a stale location or stale activity recognition. The job is reported as still running
 * and is marked finished once that task ends. A set AppStart skips the work for exactly one run
 * and is then cleared.
 */
using Android.App;
using Android.App.Job;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.Common.Model;
using Sentry;
using System;
using System.Threading.Tasks;

namespace DormeLia.BLL_Android.Receiver
{
    [Service(Name = "ch.torvonix.garsator.TrackingSchedulerJob",
            Permission = "android.permission.BIND_JOB_SERVICE")]
    public class TrackingScheduler : JobService
    {
        /// <summary>
        /// When true, the next job run does no work and finishes at once, since its task stays
        /// completed. The flag is cleared on every run.
        /// </summary>
        public static bool AppStart = false;

        public override bool OnStartJob(JobParameters jobParams)
        {
            ErrorHandler.WriteErrorMessage($"JobScheduler Start", AppMessagetype.Debug, "TrackingScheduler", "OnStartJob");
            var context = global::Android.App.Application.Context;
            Task t = Task.CompletedTask;
            if (!AppStart)
            {
                try
                {
                    // The surrounding catch only sees failures in starting the task. Errors thrown
                    // inside it surface on the task, which is handed to Helper.LogExceptions.
                    t = Task.Run(async () =>
                     {
                         await TrackingStarter.StartServices(false, context);
                         if (Login.AppUser == null || Login.AppUser.Id == 0)
                             TrackingStarter.GetUser();
                         await DataUploadHandlerAndroid.DataUploadAndroid(true);
                         // LastGeopoint starts at MinValue, so the first run in a process always
                         // asks for a current location.
                         if (LocationUpdatesBroadcastReceiver.LastGeopoint < DateTime.Now.AddMinutes(-15))
                             TrackingService.GetCurrentLocation(false, true, false);
                         // Activity recognition is restarted when no activity update came in the
                         // last hour, creating the handler first if none exists.
                         if (ActivityUpdateReceiver.LastActivityUpdate < DateTime.Now.AddMinutes(-60))
                         {
                             if (TrackingService.Acr == null)
                                 TrackingService.Acr = new ActivityRecognitionHandler(context);
                             TrackingService.Acr.StartActivityRecognition(context);
                         }

                     });
                    DormeLia.BLL_Track.Helper.LogExceptions(t);
                }
                catch (Exception exc)
                {
                    SentrySdk.CaptureException(exc);
                    ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(exc), AppMessagetype.Error, "TrackingScheduler", "OnStartJob");
                }
            }
            AppStart = false;
            // true: the job runs on; it is marked finished, with no reschedule, once the background
            // task has ended.
            t.ContinueWith(_ => JobFinished(jobParams, false));
            return true;
        }

        public override bool OnStopJob(JobParameters jobParams)
        {
            // false: a job stopped by the system is not rescheduled.
            return false;
        }
    }
}
