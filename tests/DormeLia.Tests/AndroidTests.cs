/*
 * Runs the app's tracking part against a simulated phone and checks what ends up in its SQLite
 * database, on the running test server and in the phone's recorded state. Each test first calls
 * FreshPhoneAsync, which resets the shared static state, empties the tables and logs the
 * participant in. Most tests then call TrackingStarter.StartServices, push an event into the phone
 * (a fix, an activity transition, a sensor sample, a push message or a broadcast) and poll until
 * the result shows. Because the tracking classes keep their state in statics that live as long as
 * the test process, running tests in parallel or skipping the reset would let one test's services
 * and rows leak into the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.Hardware;
using DormeLia.BLL_Android;
using DormeLia.BLL_Android.Receiver;
using DormeLia.BLL_APIServices;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.Common.Interface;
using DormeLia.Common.Model;
using SQLite;
using Xamarin.Essentials;
using Xunit;
using Location = Android.Locations.Location;

namespace DormeLia.Tests
{
    /// <summary>
    /// The background jobs of the tracking part (DormeLia.BLL_Android) on the Android stand-in:
    /// what the phone delivers goes through its own services and receivers into the app's database.
    /// </summary>
    public class AndroidTests
    {
        /// <summary>
        /// Opens a new connection on the tracker's "GeoTracker" database for each call, so every
        /// poll reads rows other connections have committed since the last one.
        /// </summary>
        private static List<T> Rows<T>() where T : new()
        {
            using (var db = new SQLiteConnection(Path.Combine(TestApp.DataFolder, "GeoTracker"), true))
            {
                return db.Table<T>().ToList();
            }
        }

        /// <summary>
        /// Polls up to 200 times with 50 ms between checks, so it gives up after roughly ten
        /// seconds. The condition is checked once more for the assertion, so a condition that turns
        /// true during the last delay still passes.
        /// </summary>
        private static async Task WaitFor(Func<bool> condition, string what)
        {
            for (var i = 0; i < 200 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition(), "Timed out waiting for " + what);
        }

        private static async Task<T> WaitForRow<T>(Func<T, bool> match) where T : new()
        {
            // The table is read a second time to return the row, so the row returned is the first
            // match in a fresh read, not necessarily the row the poll saw.
            await WaitFor(() => Rows<T>().Any(match), typeof(T).Name);
            return Rows<T>().First(match);
        }

        /// <summary>
        /// A new phone with location and motion permissions granted, the tracking part stopped,
        /// empty tables and the sample participant logged in at the running server.
        /// </summary>
        private static async Task<Context> FreshPhoneAsync()
        {
            // The static fields of the tracking classes outlive a single test, so each one that
            // decides whether or how tracking runs is reset here, along with the phone.
            Phone.Reset();
            foreach (var permission in new[] { Manifest.Permission.AccessFineLocation, Manifest.Permission.AccessBackgroundLocation, Manifest.Permission.ActivityRecognition })
                Phone.SetPermission(permission, true);
            TrackingService.IsServiceRunning = false;
            TrackingService.LocParameters = null;
            TrackingService.Currentparameters = null;
            TrackingService.LocRequest = null;
            TrackingService.Acr = null;
            TrackingService.GeofencingHandling = null;
            TrackingService.BeaconMg = null;
            TrackingService.CurrentlyCalculating = false;
            // Puts the last run three minutes back; the notification-tap test sets this again
            // before it expects tracking to restart.
            TrackingStarter.LastRun = DateTime.Now.AddMinutes(-3);
            TrackingStarter.LastLatitude = TrackingStarter.LastLongitude = 0;
            TrackingStarter.ApplicationContex = null;
            TrackingScheduler.AppStart = false;
            ActivityUpdateReceiver.CurrentActivity = null;
            LocationUpdatesBroadcastReceiver.LastGeopoint = DateTime.MinValue;

            // The login below and the upload test both need the test server and a network
            // connection, so Wi-Fi with internet access is set first.
            await TestServer.EnsureStartedAsync();
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            Connectivity.ConnectionProfiles = new[] { ConnectionProfile.WiFi };
            // InitAsync runs before the tables are emptied, so there is a database to empty, and
            // again afterwards, so the tracker starts from the empty tables.
            await MainTracker.InitAsync(TestApp.DataFolder);
            using (var db = new SQLiteConnection(Path.Combine(TestApp.DataFolder, "GeoTracker"), true))
            {
                db.DeleteAll<User>();
                db.DeleteAll<Device>();
                db.DeleteAll<GeoRegion>();
                db.DeleteAll<BeaconRegion>();
                db.DeleteAll<LocationParameter>();
                db.DeleteAll<GeoPoint>();
                db.DeleteAll<DailyPoint>();
                db.DeleteAll<MotionActivity>();
                db.DeleteAll<Accelerometer>();
                db.DeleteAll<GeofencePing>();
                db.DeleteAll<BeaconPing>();
            }
            await MainTracker.InitAsync(TestApp.DataFolder);
            // The cleared token and upload and login times make the login go to the server again
            // instead of reusing an earlier test's session.
            ApiConnection.BearerToken = null;
            ApiDataHandler.LastUpload = ApiDataHandler.LastFullUpload = ApiDataHandler.LastLogin = null;
            await Login.CheckLoginAsync(TestServer.Participant, TestServer.ParticipantPassword, true);
            // Tests that check UserId expect 101 on every row, the user id this login is expected
            // to give.
            Assert.Equal(LoginState.ACTIVE, Login.AppUser.Login);
            return Application.Context;
        }

        /// <summary>
        /// The start must leave one running foreground service, one location request, one
        /// transition request and one persisted periodic job.
        /// </summary>
        [Fact]
        public async Task StartServices_RunsTheServiceInForegroundWithLocationRequestRecognitionAndJob()
        {
            var context = await FreshPhoneAsync();

            await TrackingStarter.StartServices(true, context);

            var service = Assert.IsType<TrackingService>(Phone.Services[typeof(TrackingService)]);
            Assert.True(TrackingService.IsServiceRunning);
            Assert.Equal("service", service.ForegroundNotification.ChannelId);
            // The service's foreground notification must be the one the notification manager holds
            // under id 10.
            Assert.Same(service.ForegroundNotification, Phone.NotificationManager.Notifications[10]);
            var request = Assert.Single(Phone.FusedLocation.Requests);
            Assert.Equal(typeof(LocationUpdatesBroadcastReceiver), request.Key.Intent.Component.Type);
            // The location request must target LocationUpdatesBroadcastReceiver and use the
            // service's own interval and smallest displacement.
            Assert.Equal((TrackingService.UpdateInterval, TrackingService.SmallestDisplacement), (request.Value.Interval, request.Value.SmallestDisplacement));
            Assert.Equal(5, Assert.Single(ActivityRecognitionClient.TransitionRequests).Value.Transitions.Count);
            var job = Assert.Single(Phone.JobScheduler.AllPendingJobs);
            // The interval 30 * 60 * 1000 ms is 1,800,000 ms, thirty minutes. Persisted jobs are
            // kept by the job scheduler across a reboot.
            Assert.Equal((28, typeof(TrackingScheduler), 30 * 60 * 1000L, true), (job.Id, job.Service.Type, job.IntervalMillis, job.IsPersisted));
        }

        [Fact]
        public async Task LocationIntent_StoresGeoPointAndDailyPoint()
        {
            var context = await FreshPhoneAsync();
            await TrackingStarter.StartServices(true, context);
            // Moves the time of the last stored point a day back before the fix is sent.
            LocationHelper.LastGeoPoint = DateTime.Now.AddDays(-1);

            // The phone must report exactly one delivery of the fix.
            Assert.Equal(1, Phone.SendLocation(new Location(47.3701, 8.5402) { Accuracy = 8, Speed = 2 }));

            var point = await WaitForRow<GeoPoint>(p => p.Latitude == 47.3701);
            Assert.Equal((8.5402, 8.0, 101), (point.Longitude, point.HorizontalAccuracy, point.UserId));
            // The expected 7.2 is the speed of 2 that was sent, times 3.6. That is metres per
            // second turned into kilometres per hour, compared to three decimals.
            Assert.Equal(7.2, point.Speed.Value, 3);
            await WaitForRow<DailyPoint>(d => d.Date == DateTime.Today);
            Assert.Equal((47.3701, 8.5402), (TrackingStarter.LastLatitude, TrackingStarter.LastLongitude));
        }

        [Fact]
        public async Task ActivityTransition_StoresMotionActivityAndAppliesItsLocationParameters()
        {
            var context = await FreshPhoneAsync();
            await TrackingStarter.StartServices(true, context);

            Assert.Equal(1, Phone.SendActivityTransition(DetectedActivity.InVehicle, ActivityTransition.ActivityTransitionEnter));

            var row = await WaitForRow<MotionActivity>(m => m.Activity == ActivityType.InVehicle);
            Assert.Equal((ActivityEvent.Start, 101), (row.Event, row.UserId));
            await WaitFor(() => TrackingService.IsInVehicle, "the vehicle flag");
            var expected = await DbHandler.GetLocationParameterAsync(ActivityType.InVehicle);
            var inForce = Assert.Single(Phone.FusedLocation.Requests).Value;
            // MinDistanceFilter is cast to float because the tuples are compared as values, and a
            // double element would never equal the request's float SmallestDisplacement.
            Assert.Equal((expected.Interval, expected.FastestInterval, expected.Priority, (float)expected.MinDistanceFilter),
                (inForce.Interval, inForce.FastestInterval, inForce.Priority, inForce.SmallestDisplacement));
        }

        [Fact]
        public async Task AccelerometerSamples_AreSummarisedPerWindow()
        {
            var context = await FreshPhoneAsync();
            Assert.True(Login.AppUser.SaveSensorData && Login.AppUser.GetSensorData);
            await TrackingStarter.StartServices(true, context);

            // The first sample closes the first window; the next window runs ten seconds.
            Assert.Equal(1, Phone.SendSensor(SensorType.LinearAcceleration, 0.5f, 0.5f, 0.5f));
            // The wait makes sure the first window's row exists before the next samples are sent,
            // so they fall into the second window.
            await WaitForRow<Accelerometer>(a => true);
            Phone.SendSensor(SensorType.LinearAcceleration, 1f, -2f, 0f);
            Phone.SendSensor(SensorType.LinearAcceleration, 3f, 0f, 0f);
            // Waiting 10.1 s outlasts the ten-second window, so the next sample closes it and is
            // counted in it.
            await Task.Delay(10100);
            Phone.SendSensor(SensorType.LinearAcceleration, 2f, 2f, 0f);

            var window = await WaitForRow<Accelerometer>(a => a.MaxX == 3);
            // The second window holds x values 1, 3 and 2: average 2, min 1, max 3. The y values
            // -2, 0 and 2 average 0.
            Assert.Equal((2.0, 0.0, 3.0, 1.0), (window.AverageX, window.AverageY, window.MaxX, window.MinX));
            // The deviation divides by the sample count: ((1-2)² + (3-2)² + 0) / 3 = 2/3, and its
            // square root is about 0.816.
            Assert.Equal(Math.Sqrt(2.0 / 3), window.StdDevX, 6);
            // Two rows: one for the single first sample and one for the three-sample window.
            Assert.Equal(2, Rows<Accelerometer>().Count);
        }

        [Fact]
        public async Task AccelerometerSpike_WhileDrivingWithNoUserSignedIn_AppliesWalkingParameters()
        {
            var context = await FreshPhoneAsync();
            await TrackingStarter.StartServices(true, context);
            Phone.SendActivityTransition(DetectedActivity.InVehicle, ActivityTransition.ActivityTransitionEnter);
            await WaitFor(() => TrackingService.IsInVehicle, "the vehicle flag");
            // With the vehicle flag set, the user row is deleted and Login.AppUser is set to null,
            // so the spike is handled with no user at all.
            using (var db = new SQLiteConnection(Path.Combine(TestApp.DataFolder, "GeoTracker"), true))
                db.DeleteAll<User>();
            Login.AppUser = null;

            Phone.SendSensor(SensorType.LinearAcceleration, 1f, 1f, 1f);
            // The samples are 10.1 s apart, so the second one closes a window that holds both of
            // them.
            await Task.Delay(10100);
            Phone.SendSensor(SensorType.LinearAcceleration, 3f, 3f, 3f);

            var walking = await DbHandler.GetLocationParameterAsync(ActivityType.Walking);
            await WaitFor(() => TrackingService.LocRequest.Interval == walking.Interval, "the walking parameters");
        }

        [Fact]
        public async Task PeriodicJob_UploadsTheStoredDataToTheServer()
        {
            var context = await FreshPhoneAsync();
            await TrackingStarter.StartServices(true, context);
            await DbHandler.InsertAsync(new GeoPoint { UserId = 101, Latitude = 47.36, Longitude = 8.53, GeoDate = DateTime.Now });
            // The largest id is the row just inserted, which is followed to the server and then
            // out of the local table.
            var id = Rows<GeoPoint>().Max(p => p.Id);

            // Phone.RunJobs must run exactly one job: the periodic one that StartServices
            // scheduled.
            var job = Assert.Single(Phone.RunJobs());

            // The job counts as finished when the phone has recorded the pair (28, false) for it.
            await WaitFor(() => job.Finished.Contains((28, false)), "the job to finish");
            // The upload must reach the participant's store on the server, under "GeoPoints" and
            // keyed by the local row id.
            await WaitFor(() => TestServer.Store.Find(TestServer.Participant).Uploads.TryGetValue("GeoPoints", out var points) && points.ContainsKey(id), "the upload");
            await WaitFor(() => Rows<GeoPoint>().All(p => p.Id != id), "the uploaded row to be removed");
        }

        [Fact]
        public async Task GeofenceTransitions_StoreGeofencePings()
        {
            var context = await FreshPhoneAsync();
            await TrackingStarter.StartServices(true, context);
            // The start's region check must register geofences for four zones before any fix is
            // sent.
            await WaitFor(() => Phone.Geofencing.Fences.Count == 4, "the geofences of the four zones");

            // A fix at 47.3769, 8.5417 must give an Enter ping for zone 1. The fix at 47.38 sent
            // next must give an Exit ping for the same zone.
            Phone.SendLocation(new Location(47.3769, 8.5417) { Accuracy = 10 });
            var enter = await WaitForRow<GeofencePing>(p => p.GeofenceId == 1);
            Phone.SendLocation(new Location(47.3800, 8.5417) { Accuracy = 10 });
            var exit = await WaitForRow<GeofencePing>(p => p.GeofenceId == 1 && p.Type == GeofenceType.Exit);

            // The ping's Identifier holds the zone id as text, "1".
            Assert.Equal((GeofenceType.Enter, "1", 101, 47.3769), (enter.Type, enter.Identifier, enter.UserId, enter.Latitude));
            Assert.Equal(47.38, exit.Latitude);
            Assert.Equal(2, Rows<GeofencePing>().Count);
        }

        [Fact]
        public async Task RegionCheck_SkippedWhileAnotherRuns_LeavesItMarkedBusy()
        {
            var context = await FreshPhoneAsync();
            await TrackingStarter.StartServices(true, context);
            // Waiting until the start's own region check is done keeps it from being the call that
            // runs while the second one is skipped.
            await WaitFor(() => !TrackingService.CurrentlyCalculating, "the start's region check");

            // The first check is left running without await. The second is awaited and must return
            // while the first still holds the busy flag.
            var first = TrackingService.CheckIfRegionsChanged(47.37, 8.54, context);
            await TrackingService.CheckIfRegionsChanged(47.37, 8.54, context);

            Assert.True(TrackingService.CurrentlyCalculating);
            await first;
            Assert.False(TrackingService.CurrentlyCalculating);
        }

        [Fact]
        public async Task ServiceCreatedAgain_OnlyTheNewServiceWatchesBeacons()
        {
            var context = await FreshPhoneAsync();
            var intent = new Intent(context, typeof(TrackingService));
            context.StartForegroundService(intent);
            // StopService must return true because the service is running. Starting it again must
            // create a new service instance.
            Assert.True(context.StopService(intent));

            context.StartForegroundService(intent);

            var service = Phone.Services[typeof(TrackingService)];
            // The phone's beacon manager must hold only the new service, as its sole monitor
            // notifier and its sole range notifier.
            Assert.Same(service, Assert.Single(Phone.BeaconManager.MonitorNotifiers));
            Assert.Same(service, Assert.Single(Phone.BeaconManager.RangeNotifiers));
        }

        [Fact]
        public async Task StillTransition_AppliesStillParametersAndSetsAHelperZoneAroundTheFix()
        {
            var context = await FreshPhoneAsync();
            await TrackingStarter.StartServices(true, context);
            // This fix is where the helper zone must be centred once the Still transition arrives.
            Phone.SendLocation(new Location(47.3600, 8.5300) { Accuracy = 10 });

            Phone.SendActivityTransition(DetectedActivity.Still, ActivityTransition.ActivityTransitionEnter);

            await WaitFor(() => Phone.Geofencing.Fences.Any(f => f.Fence.RequestId.StartsWith(GeofencingHandler.HelperZonePrefix)), "the helper zone");
            var helper = Phone.Geofencing.Fences.Single(f => f.Fence.RequestId.StartsWith(GeofencingHandler.HelperZonePrefix)).Fence;
            // The helper zone must report exits only, and it must sit at the coordinates of the
            // last fix.
            Assert.Equal((47.36, 8.53, Geofence.GeofenceTransitionExit), (helper.Latitude, helper.Longitude, helper.TransitionTypes));
            var still = await DbHandler.GetLocationParameterAsync(ActivityType.Still);
            Assert.Equal((still.Interval, still.Priority), (TrackingService.LocRequest.Interval, TrackingService.LocRequest.Priority));
            Assert.True(TrackingService.IsStationary);
        }

        [Fact]
        public async Task SignificantMotion_AsksForAFixThatIsStored()
        {
            var context = await FreshPhoneAsync();
            await TrackingStarter.StartServices(true, context);

            // The first trigger must reach one listener. The 0 at the end means that listener is
            // not armed again by the time the fix is stored.
            Assert.Equal(1, Phone.TriggerSignificantMotion());
            Phone.SendLocation(new Location(47.3650, 8.5350) { Accuracy = 12 });

            await WaitForRow<GeoPoint>(p => p.InputSource == GeoSource.Android && p.Latitude == 47.365);
            Assert.Equal(0, Phone.TriggerSignificantMotion());
        }

        /// <summary>
        /// Before API 29 no runtime permission is needed for activity recognition, so SDK 28
        /// recognises even with the permission denied. On 33, recognition needs it granted.
        /// </summary>
        [Theory]
        [InlineData(33, false, false)]
        [InlineData(33, true, true)]
        [InlineData(28, false, true)]
        public async Task ActivityRecognition_NeedsTheMotionPermissionFromApi29(int sdk, bool motionGranted, bool recognising)
        {
            var context = await FreshPhoneAsync();
            // The SDK version is changed in a static field that the fresh-phone reset above does
            // not set.
            Android.OS.Build.VERSION.SdkInt = (Android.OS.BuildVersionCodes)sdk;
            Phone.SetPermission(Manifest.Permission.ActivityRecognition, motionGranted);

            await TrackingStarter.StartServices(true, context);

            Assert.Equal(recognising, ActivityRecognitionClient.TransitionRequests.Count == 1);
            Assert.Equal(recognising, Phone.SensorManager.TriggerListeners.Count == 1);
            // The location request is made in every case, whatever happens to recognition.
            Assert.Single(Phone.FusedLocation.Requests);
        }

        [Fact]
        public async Task ActivityRecognition_PeriodicAndTransitionUpdatesReplaceEachOther()
        {
            var context = await FreshPhoneAsync();
            await TrackingStarter.StartServices(true, context);

            // Continuous recognition must remove the transition request and leave one periodic
            // update request. Starting transition recognition must do the reverse.
            TrackingService.Acr.StartContiniousActivityRecognition(context);
            Assert.Empty(ActivityRecognitionClient.TransitionRequests);
            Assert.Single(ActivityRecognitionClient.UpdateRequests);

            TrackingService.Acr.StartActivityRecognition(context);
            Assert.Empty(ActivityRecognitionClient.UpdateRequests);
            Assert.Single(ActivityRecognitionClient.TransitionRequests);
        }

        [Fact]
        public async Task ForegroundNotificationTap_OpensTheAppAndRestartsStoppedTracking()
        {
            var context = await FreshPhoneAsync();
            await TrackingStarter.StartServices(true, context);
            // The content intent is read before the service is stopped, so it is the one the
            // stopped service's notification carried.
            var tap = ((Service)Phone.Services[typeof(TrackingService)]).ForegroundNotification.ContentIntent;
            Assert.True(context.StopService(new Intent(context, typeof(TrackingService))));
            TrackingStarter.LastRun = DateTime.Now.AddMinutes(-3);

            // Sending the tap must start the MAIN activity once, and tracking must start again.
            tap.Send();

            Assert.Equal("android.intent.action.MAIN", Assert.Single(Phone.StartedActivities).Action);
            await WaitFor(() => TrackingService.IsServiceRunning && Phone.Services.ContainsKey(typeof(TrackingService)), "tracking again");
        }

        [Fact]
        public async Task PushMessage_ShowsNotificationThatOpensTheApp()
        {
            await FreshPhoneAsync();
            Phone.AddManifest(typeof(DormeLia.Droid.FirebaseMessageReceiver).Assembly);

            // A data payload with title and body must give notification 901 on the "default"
            // channel, and tapping it must open the app through a MAIN intent.
            Assert.True(Phone.Push(new Firebase.Messaging.RemoteMessage(new Dictionary<string, string> { ["title"] = "Questionnaire", ["body"] = "Please answer today's questions" }, null)));

            var notification = Phone.NotificationManager.Notifications[901];
            Assert.Equal(("default", "Questionnaire", "Please answer today's questions"), (notification.ChannelId, notification.Title, notification.Text));
            Assert.Equal("android.intent.action.MAIN", notification.ContentIntent.Intent.Action);

            // A message with only a notification payload (its data map is empty) is shown too.
            Assert.True(Phone.Push(new Firebase.Messaging.RemoteMessage(null, new Firebase.Messaging.RemoteMessage.Notification("Reminder", "Carry your phone today"))));
            // The second message must replace the first under the same id 901 instead of adding a
            // new notification.
            Assert.Equal("Carry your phone today", Phone.NotificationManager.Notifications[901].Text);
        }

        [Fact]
        public async Task NewPushToken_IsStoredWithTheDevice()
        {
            await FreshPhoneAsync();
            Phone.AddManifest(typeof(DormeLia.Droid.FirebaseMessageReceiver).Assembly);
            // A new GUID in the token keeps a Device row from an earlier run from matching.
            var token = "token-" + Guid.NewGuid();

            Assert.True(Phone.NewToken(token));

            await WaitFor(() => Rows<Device>().Any(d => d.PushToken == token), "the stored token");
        }

        [Fact]
        public async Task BootCompleted_StartsTracking()
        {
            await FreshPhoneAsync();
            // Adding the manifest of the tracking assembly registers its receivers with the phone,
            // so the boot broadcast must reach exactly one of them.
            Phone.AddManifest(typeof(TrackingService).Assembly);

            Assert.Equal(1, Phone.SendBroadcast(new Intent("android.intent.action.BOOT_COMPLETED")));

            await WaitFor(() => TrackingService.IsServiceRunning && Phone.JobScheduler.AllPendingJobs.Count == 1, "tracking and its job");
            Assert.Single(Phone.FusedLocation.Requests);
        }
    }
}
