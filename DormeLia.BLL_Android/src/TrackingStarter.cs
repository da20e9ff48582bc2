/*
 * Starts and keeps alive background tracking on Android. StartServices throttles repeated
 * triggers, makes sure the database is open, and then either starts TrackingService, restarts it
 * when it has no monitored beacon regions, or starts activity recognition on it. It then asks the
 * service to refresh regions and geofencing zones from the last stored coordinates. Finally it
 * makes sure a persisted 30-minute periodic job with id 28 is scheduled for TrackingScheduler.
 * Static properties hold shared state, such as the last position and the last accepted run time,
 * across these calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Util;
using AndroidX.Core.App;
using DormeLia.BLL_Android.Receiver;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.Common.Interface;
using DormeLia.Common.Model;
using Sentry;
using Java.Interop;

namespace DormeLia.BLL_Android
{
    public static class TrackingStarter
    {
        /// <summary>
        /// Zero means no position is known yet; StartServices skips geofence handling while either
        /// coordinate is 0.
        /// </summary>
        public static double LastLongitude { get; set; } = 0;
        public static double LastLatitude { get; set; } = 0;
        public static System.DateTime LastRun = System.DateTime.Now.AddMinutes(-3);
        public static Dictionary<string, long> GeofenceStays { get; set; } = new Dictionary<string, long>();
        public static List<BeaconPing> ExitList { get; set; } = new List<BeaconPing>();
        /// <summary>
        /// Thirty minutes in milliseconds: 30 × 60 × 1000 = 1,800,000, which is passed to
        /// SetPeriodic.
        /// </summary>
        private static readonly int Periodicity = (int)Java.Util.Concurrent.TimeUnit.Minutes.ToMillis(30);
        
        private static Context _applicationContext;
        /// <summary>
        /// Falls back to the global application context until a value is set; assigning null brings
        /// the fallback back.
        /// </summary>
        public static Context ApplicationContex 
        { 
            get
            {
                if (_applicationContext == null)
                {
                    return Android.App.Application.Context;
                }
                else
                {
                    return _applicationContext;
                }
            }
            set
            {
                _applicationContext = value;
            }
        }

        public static async Task StartServices (bool forceStart, Context context)
        {
            try
            {
                // Calls less than one minute after the previous accepted call return at once, so
                // bursts of triggers start the services only once; a forced start always passes.
                // LastRun starts three minutes in the past so the first call always passes.
                if (!forceStart && LastRun > System.DateTime.Now.AddMinutes(-1))
                {
                    return;
                }
                LastRun = System.DateTime.Now;

                // A null caller context is replaced so the Intent and the service calls below
                // still have a context.
                if (context == null)
                {
                    context = Android.App.Application.Context;
                }
                // Blocks until the database connection exists, before any service is started.
                CheckDb();

                Intent intentTracking = new Intent(context, typeof(TrackingService));

                if (!TrackingService.IsServiceRunning)
                {
                    // From Android 8 (O) on, a service started from the background must be started
                    // as a foreground service and must then call StartForeground within the
                    // platform's time limit.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    {
                        context.StartForegroundService(intentTracking);
                    }
                    else
                    {
                        context.StartService(intentTracking);
                    }
                }
                else
                {
                    // A running service with no beacon manager or no monitored regions counts as
                    // broken and is stopped and started again; a failed stop is only reported, so
                    // the restart still happens.
                    if (TrackingService.BeaconMg == null || TrackingService.BeaconMg.MonitoredRegions == null || TrackingService.BeaconMg.MonitoredRegions.Count == 0)
                    {
                        try
                        {
                            context.StopService(intentTracking);
                        }
                        catch (Exception ex)
                        {
                            SentrySdk.CaptureException(ex);
                        }

                        if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                        {
                            context.StartForegroundService(intentTracking);
                        }
                        else
                        {
                            context.StartService(intentTracking);
                        }
                    }
                    else
                    {
                        // The handler is created once and then reused on later calls.
                        if (TrackingService.Acr == null)
                        {
                            TrackingService.Acr = new ActivityRecognitionHandler(context);
                        }

                        // Below Android 10 (Q), activity recognition needs no runtime permission,
                        // so it starts without a check; from Q on it starts only when the motion
                        // permission is allowed, otherwise ActivityIsRunning stays unchanged.
                        if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
                        {
                            TrackingService.Acr.StartActivityRecognition(context);
                            TrackingService.ActivityIsRunning = true;
                        }
                        else if (MotionPermissions.CheckMotionPermission(context) == LocationStateAndroid.Allowed)
                        {
                            TrackingService.Acr.StartActivityRecognition(context);
                            TrackingService.ActivityIsRunning = true;
                        }
                    }
                }
                // Runs on every accepted call, including right after a fresh service start.
                await TrackingService.CheckIfRegionsChanged(TrackingStarter.LastLatitude, TrackingStarter.LastLongitude, context).ConfigureAwait(false);
                if (TrackingStarter.LastLatitude != 0 && TrackingStarter.LastLongitude != 0 && TrackingService.GeofencingHandling != null)
                {
                    await TrackingService.GeofencingHandling.HandleGeofencingZonesAsync(TrackingStarter.LastLatitude, TrackingStarter.LastLongitude, context).ConfigureAwait(false);
                }
                // Scheduling comes last, so an exception above skips it; every exception is
                // reported to Sentry and the app log and not rethrown, so callers never see a
                // failure.
                CreateJobScheduler(context);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "TrackingStarter", "StartServiceAsync");
            }
        }

        public static void CheckDb()
        {
            // The async tracker initialization runs on the thread pool, and the caller blocks on
            // Result; this way the wait does not depend on the caller's synchronization context.
            if (!DbHandler.CheckConnection())
            {
                var dbPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                var ret = Task.Run(async () => {
                        return await MainTracker.InitAsync(dbPath);
                    }
                ).Result;
            }            
        }

        /// <summary>
        /// Loads the stored user synchronously; Login.AppUser is replaced only when a user is
        /// found, so a null result keeps the previous value.
        /// </summary>
        public static void GetUser()
        {
            CheckDb();
            Task<User> t = Task.Run(async () => {
                    return await DbHandler.GetUserAsync();
                }
            );
            if (t.Result != null)
            {
                Login.AppUser = t.Result;
            }
        }

        public static void CreateJobScheduler(Context context)
        {
            // The same fixed id is used for the pending-job lookup and for scheduling, so both
            // must change together.
            int ID = 28;
            // Returning early leaves an existing job in place, so its period is not reset on every
            // call.
            if (IsJobServiceOn(context, ID))
            {
                if (Login.AppUser?.ShowAdminMessage ?? false)
                {
                    ErrorHandler.WriteErrorMessage("JobScheduler Still Scheduled", AppMessagetype.Info, "TrackingStarter", "CreateJobScheduler");
                }
                return;
            }

            JobInfo.Builder builder = JobSchedulerHelpers.CreateJobBuilderUsingJobId<TrackingScheduler>(context, ID);
            builder.SetPeriodic(Periodicity);
            // A persisted job survives reboots, which Android allows only with the boot-completed
            // permission.
            builder.SetPersisted(true);
            JobInfo jobInfo = builder.Build();

            JobScheduler jobScheduler = (JobScheduler)context.GetSystemService(Context.JobSchedulerService);
            if (jobScheduler != null)
            {
                int result = jobScheduler.Schedule(jobInfo);
                if (JobScheduler.ResultSuccess == result)
                {
                    ErrorHandler.WriteErrorMessage("JobScheduler Successful Scheduled", AppMessagetype.Info, "TrackingStarter", "CreateJobScheduler");
                }
                else
                {
                    ErrorHandler.WriteErrorMessage("JobScheduler Successful Not Scheduled", AppMessagetype.Info, "TrackingStarter", "CreateJobScheduler");
                }
            }
        }
        /// <summary>
        /// Scans this app's pending jobs for the id and returns false when the scheduler service is
        /// unavailable or no job matches.
        /// </summary>
        public static bool IsJobServiceOn(Context context, int jobId)
        {
            JobScheduler jobScheduler = (JobScheduler)context.GetSystemService(Context.JobSchedulerService);

            bool hasBeenScheduled = false;
            if (jobScheduler != null)
            {
                foreach (JobInfo jobInfo in jobScheduler.AllPendingJobs)
                {
                    if (jobInfo.Id == jobId)
                    {
                        hasBeenScheduled = true;
                        break;
                    }
                }
            }

            return hasBeenScheduled;
        }
    }
}
