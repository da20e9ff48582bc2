/*
 * Runs the app's core logic against its real SQLite database in TestApp.DataFolder. Each test
 * first calls MainTracker.InitAsync, which sets up the database and Login.AppUser. Raw, Clear and
 * Rows use a second connection to the same "GeoTracker" file to empty or read tables without going
 * through DbHandler. Eventually polls for writes the code under test starts without awaiting them.
 * All tests share that one file and static state such as Login.AppUser and ApiDataHandler's upload
 * times, so a test that changes a static restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.Common.Interface;
using DormeLia.Common.Model;
using SQLite;
using Xamarin.Essentials;
using Xunit;

namespace DormeLia.Tests
{
    /// <summary>
    /// One test per job of the core parts (DormeLia.Common, .DAL, .BLL_APIServices, .BLL_Track),
    /// through their own code on the app's database in the shared test data folder.
    /// </summary>
    public class CoreTests
    {
        /// <summary>A second connection to the app's database file, for preparing and reading rows.</summary>
        internal static SQLiteConnection Raw() =>
            new SQLiteConnection(Path.Combine(TestApp.DataFolder, "GeoTracker"), true);

        /// <summary>
        /// InitAsync runs before the delete so the database is set up when the table is emptied
        /// through the second connection.
        /// </summary>
        internal static async Task Clear<T>()
        {
            await MainTracker.InitAsync(TestApp.DataFolder);
            using (var db = Raw())
            {
                db.DeleteAll<T>();
            }
        }

        /// <summary>
        /// The new() constraint comes from sqlite-net's Table&lt;T&gt;. The query goes straight to
        /// the file, so it shows exactly what the code under test stored.
        /// </summary>
        internal static List<T> Rows<T>() where T : new()
        {
            using (var db = Raw())
            {
                return db.Table<T>().ToList();
            }
        }

        /// <summary>Waits for a write the code starts in the background.</summary>
        internal static async Task<bool> Eventually(Func<Task<bool>> check)
        {
            // There are 100 tries 50 ms apart, so the wait lasts about five seconds plus the time
            // the checks take. It returns false rather than throwing, so each caller asserts with
            // its own message.
            for (var i = 0; i < 100; i++)
            {
                if (await check())
                    return true;
                await Task.Delay(50);
            }
            return false;
        }

        [Fact]
        public async Task StartUp_KeepsDeviceId_RecordsPreviousId()
        {
            await MainTracker.InitAsync(TestApp.DataFolder);
            // This captures the id the device got on the first start, to compare against after
            // each restart.
            var deviceId = (await DbHandler.GetUserAsync()).UserDevice.DeviceId;

            // A second start keeps the id and records no previous one.
            Assert.True(await MainTracker.InitAsync(TestApp.DataFolder));
            var stored = await DbHandler.GetUserAsync();
            Assert.Equal(deviceId, stored.UserDevice.DeviceId);
            Assert.Null(stored.UserDevice.PrevDeviceId);

            // A stored id that differs from this device's becomes the previous id.
            Login.AppUser.UserDevice.DeviceId = "old-device";
            // Saving a different id makes the stored user look as if it came from another device;
            // the next InitAsync has to move that id to PrevDeviceId and restore this device's id.
            await DbHandler.AddUpdateUser(Login.AppUser);
            Assert.True(await MainTracker.InitAsync(TestApp.DataFolder));
            stored = await DbHandler.GetUserAsync();
            Assert.Equal(deviceId, stored.UserDevice.DeviceId);
            Assert.Equal("old-device", stored.UserDevice.PrevDeviceId);
            // One row in each table shows that the id change updated the existing user and device
            // rather than adding new ones.
            Assert.Single(Rows<User>());
            Assert.Single(Rows<Device>());
        }

        [Fact]
        public async Task ErrorLog_LeavesAppMessageInfoRow()
        {
            await MainTracker.InitAsync(TestApp.DataFolder);
            // A Guid in the text keeps this row apart from messages that earlier tests or runs
            // left in the same database.
            var text = "core-test " + Guid.NewGuid();

            // The call returns without waiting for the row to be written, which is why the check
            // below polls.
            ErrorHandler.WriteErrorMessage(text, AppMessagetype.Error, "CoreTests", "ErrorLog");

            AppMessageInfo row = null;
            // The lambda assigns row as a side effect, so once the wait succeeds the matching
            // message is available for the field checks.
            Assert.True(await Eventually(async () =>
                (row = (await DbHandler.GetAppMessagesAsync(100000)).FirstOrDefault(m => m.Message == text)) != null));
            Assert.Equal(AppMessagetype.Error, row.Messagetype);
            Assert.Equal("CoreTests", row.Class);
            Assert.Equal("ErrorLog", row.Method);
            // The message row carries the device id of the logged-in user.
            Assert.Equal(Login.AppUser.UserDevice.DeviceId, row.DeviceId);
        }

        [Fact]
        public async Task StateAndReferenceDay_FollowTheDays_AndAreSaved()
        {
            await MainTracker.InitAsync(TestApp.DataFolder);
            var today = DateTime.Now.Date;
            var user = Login.AppUser;
            // One reference day lies three days back and one lies a week ahead, which gives the
            // evaluation both a past day and a next future day to move to.
            user.ReferenceDays = new List<ReferenceDate>
            {
                new ReferenceDate { ReferenceId = 1, Date = today.AddDays(-3) },
                new ReferenceDate { ReferenceId = 2, Date = today.AddDays(7) },
            };
            // The flag starts at No, so the Show asserted later can only come from the evaluation
            // itself.
            user.ReferenceDayChangeShow = ReferenceDayChange.No;

            // This helper sets the state and the current day, checks the state that
            // EvaluateStateAndReferenceDay returns, and then waits until the stored user has both
            // that state and the day the evaluation left behind.
            async Task Evaluate(ProjectStep state, DateTime day, ProjectStep expected)
            {
                Login.AppUser.ProjectState = state;
                Login.AppUser.CurrentReferenceDay = day;
                Assert.Equal(expected, HandleReferenceDay.EvaluateStateAndReferenceDay().ProjectState);
                // Each step leaves a state and day of its own, so the wait sees this step's save.
                var saved = Login.AppUser.CurrentReferenceDay;
                // Both fields are compared because the save happens in the background; a state
                // alone could match a save left over from the previous step.
                Assert.True(await Eventually(async () =>
                {
                    var stored = await DbHandler.GetUserAsync();
                    return stored.ProjectState == expected && stored.CurrentReferenceDay == saved;
                }), "saved " + expected);
            }

            // On the reference day a suitable check becomes unsuitable for that day.
            await Evaluate(ProjectStep.ActivityCheckSuitable, today, ProjectStep.ActivityCheckUnSuitable);
            // Suitable on the reference day itself gives UnSuitable, and the current day stays
            // today.
            Assert.Equal(today, Login.AppUser.CurrentReferenceDay);

            // The two days after give no alternative.
            await Evaluate(ProjectStep.ActivityCheckSuitable, today.AddDays(-2), ProjectStep.NoAlternative);
            // Both states on day −2 and day −1 give NoAlternative.
            await Evaluate(ProjectStep.ActivityCheckUnSuitable, today.AddDays(-1), ProjectStep.NoAlternative);
            await Evaluate(ProjectStep.NoAlternative, today, ProjectStep.NoAlternative);

            // From the third day on the next future day is taken and its message shown.
            await Evaluate(ProjectStep.NoAlternative, today.AddDays(-3), ProjectStep.ActivityCheckSuitable);
            Assert.Equal(today.AddDays(7), Login.AppUser.CurrentReferenceDay);
            Assert.Equal(ReferenceDayChange.Show, Login.AppUser.ReferenceDayChangeShow);

            // With no future day left, participation ends.
            Login.AppUser.ReferenceDays.RemoveAt(1);
            // With only the −3 day left there is no future day, so the state becomes Disabled and
            // the message is hidden.
            await Evaluate(ProjectStep.ActivityCheckUnSuitable, today.AddDays(-3), ProjectStep.Disabled);
            Assert.Equal(ReferenceDayChange.Hide, Login.AppUser.ReferenceDayChangeShow);
        }

        [Fact]
        public async Task AppStrings_FallBackToGerman()
        {
            // Only the four rows below exist, so each lookup has a known outcome.
            await Clear<AppString>();
            await DbHandler.InsertAsync(new AppString { Id = "InfoUrl", Language = "de", Text = "http://127.0.0.1/info/de" });
            await DbHandler.InsertAsync(new AppString { Id = "InfoUrl", Language = "en", Text = "http://127.0.0.1/info/en" });
            await DbHandler.InsertAsync(new AppString { Id = "FaqUrlAndroid", Language = "de", Text = "faq-de" });
            // The English text is empty on purpose; the test expects it to count as missing.
            await DbHandler.InsertAsync(new AppString { Id = "FaqUrlAndroid", Language = "en", Text = "" });

            // An exact language match is returned as stored.
            Assert.Equal("http://127.0.0.1/info/en", await AppStringHelper.GetTextStringAsync("InfoUrl", "en"));
            // There is no French row, so the German text comes back.
            Assert.Equal("http://127.0.0.1/info/de", await AppStringHelper.GetTextStringAsync("InfoUrl", "fr"));
            // The empty English text falls back to German too.
            Assert.Equal("faq-de", await AppStringHelper.GetTextStringAsync("FaqUrlAndroid", "en"));
            // With no row for the id in any language, the result is null rather than an empty
            // string.
            Assert.Null(await AppStringHelper.GetTextStringAsync("ValidationUrl", "en"));
        }

        [Fact]
        public async Task Refresh_SyncsZonesParametersAndDays()
        {
            // All four tables start empty, so the row counts below come only from the refresh
            // calls.
            await Clear<GeoRegion>();
            await Clear<BeaconRegion>();
            await Clear<LocationParameter>();
            await Clear<ReferenceDate>();
            var today = DateTime.Now.Date;

            // The first list stores ids 1 and 2.
            await LocationHelper.RefreshDbGeofencingZones(new List<GeoRegion>
            {
                new GeoRegion { Id = 1, Latitude = 52.5, Longitude = 13.4, DesiredAccuracy = 100 },
                new GeoRegion { Id = 2, Latitude = 48.1, Longitude = 11.6, DesiredAccuracy = 100 },
            });
            // The flag is reset so that the assertion below proves the second refresh set it.
            LocationHelper.ValueChanged = false;
            // The second list moves id 1, leaves out id 2 and adds id 3. The stored zones must
            // then match this list exactly.
            await LocationHelper.RefreshDbGeofencingZones(new List<GeoRegion>
            {
                new GeoRegion { Id = 1, Latitude = 52.6, Longitude = 13.4, DesiredAccuracy = 100 },
                new GeoRegion { Id = 3, Latitude = 50.1, Longitude = 8.7, DesiredAccuracy = 50 },
            });
            var regions = Rows<GeoRegion>().OrderBy(r => r.Id).ToList();
            Assert.Equal(new[] { 1, 3 }, regions.Select(r => r.Id));
            Assert.Equal(52.6, regions[0].Latitude);
            // Identifier is filled with the id as a string.
            Assert.Equal(new[] { "1", "3" }, regions.Select(r => r.Identifier));
            Assert.True(LocationHelper.ValueChanged);
            // An empty or missing server list never wipes the stored zones.
            await LocationHelper.RefreshDbGeofencingZones(new List<GeoRegion>());
            await LocationHelper.RefreshDbGeofencingZones(null);
            // Still two rows, which shows the empty call and the null call were both ignored.
            Assert.Equal(2, Rows<GeoRegion>().Count);

            // The same sync runs for beacons: id 1 is dropped, id 2's Minor changes from 2 to 5,
            // and id 4 is added.
            await BeaconHelper.RefreshDbBeaconZonesAsyncTask(new List<BeaconRegion>
            {
                new BeaconRegion { Id = 1, Uuid = "u1", Major = 1, Minor = 1 },
                new BeaconRegion { Id = 2, Uuid = "u2", Major = 1, Minor = 2 },
            });
            BeaconHelper.ValueChanged = false;
            await BeaconHelper.RefreshDbBeaconZonesAsyncTask(new List<BeaconRegion>
            {
                new BeaconRegion { Id = 2, Uuid = "u2", Major = 1, Minor = 5 },
                new BeaconRegion { Id = 4, Uuid = "u4", Major = 2, Minor = 1 },
            });
            var beacons = Rows<BeaconRegion>().OrderBy(r => r.Id).ToList();
            Assert.Equal(new[] { 2, 4 }, beacons.Select(r => r.Id));
            Assert.Equal(5, beacons[0].Minor);
            Assert.True(BeaconHelper.ValueChanged);

            // Parameters are matched by activity. Still changes from 100 to 50, and InVehicle is
            // added.
            await LocationHelper.RefreshLocationParameterAsync(new List<LocationParameter>
            {
                new LocationParameter { Activity = ActivityType.Still, DesiredAccuracy = 100, IsDefault = true },
            });
            await LocationHelper.RefreshLocationParameterAsync(new List<LocationParameter>
            {
                new LocationParameter { Activity = ActivityType.Still, DesiredAccuracy = 50, IsDefault = true },
                new LocationParameter { Activity = ActivityType.InVehicle, DesiredAccuracy = 10 },
            });
            Assert.Equal(50, (await DbHandler.GetLocationParameterAsync(ActivityType.Still)).DesiredAccuracy);
            Assert.Equal(10, (await DbHandler.GetLocationParameterAsync(ActivityType.InVehicle)).DesiredAccuracy);

            // Reference day 1 moves from +1 to +2, and id 2 is added at +9.
            await ReferenceDayHelper.RefreshReferenceDaysAsyncTask(new List<ReferenceDate>
            {
                new ReferenceDate { ReferenceId = 1, Date = today.AddDays(1) },
            });
            await ReferenceDayHelper.RefreshReferenceDaysAsyncTask(new List<ReferenceDate>
            {
                new ReferenceDate { ReferenceId = 1, Date = today.AddDays(2) },
                new ReferenceDate { ReferenceId = 2, Date = today.AddDays(9) },
            });
            Assert.Equal(today.AddDays(2), (await DbHandler.GetReferenceDayAsync(1)).Date);
            Assert.Equal(today.AddDays(9), (await DbHandler.GetReferenceDayAsync(2)).Date);
        }

        [Fact]
        public async Task FixRecorded_WritesGeoPointAndDailyPoint_KeepsSevenDays()
        {
            await Clear<GeoPoint>();
            await Clear<DailyPoint>();
            var today = DateTime.Now.Date;
            // Daily points are inserted for days −7 through −1, one week before today's fix.
            for (var d = 7; d >= 1; d--)
            {
                await DbHandler.InsertAsync(new DailyPoint { Date = today.AddDays(-d) });
            }
            // The last fix time is set one day back before the new fix arrives.
            LocationHelper.LastGeoPoint = DateTime.Now.AddDays(-1);

            await LocationHelper.GeoPointUpdate(new GeoPoint
            {
                Latitude = 52.52, Longitude = 13.40, GeoDate = DateTime.Now, HorizontalAccuracy = 8, InputSource = GeoSource.Android
            });

            // Exactly one GeoPoint is stored, with the fix's values.
            var point = Assert.Single(await DbHandler.GetGeoPointsAsync());
            Assert.Equal(52.52, point.Latitude);
            Assert.Equal(GeoSource.Android, point.InputSource);
            // Today's point is added and the −7 day is dropped, leaving seven days from −6 through
            // today.
            var days = (await DbHandler.GetDailyPointsAsync()).Select(p => p.Date).OrderBy(d => d).ToList();
            Assert.Equal(7, days.Count);
            Assert.Equal(today.AddDays(-6), days.First());
            Assert.Equal(today, days.Last());
        }

        [Fact]
        public async Task UploadTier_FollowsNetwork_AndThrottle()
        {
            // The static upload times are saved here and restored in the finally block, so later
            // tests see the times they had before.
            var lastUpload = ApiDataHandler.LastUpload;
            var lastFull = ApiDataHandler.LastFullUpload;
            try
            {
                // Both times are two hours old, so no throttle applies at the start.
                ApiDataHandler.LastUpload = DateTime.Now.AddHours(-2);
                ApiDataHandler.LastFullUpload = DateTime.Now.AddHours(-2);

                Connectivity.ConnectionProfiles = new ConnectionProfile[0];
                Connectivity.NetworkAccess = NetworkAccess.None;
                // With no network the result is noNetwork, even when the upload is forced.
                Assert.Equal(UploadType.noNetwork, await ApiDataHandler.UploadValidation(true));

                Connectivity.NetworkAccess = NetworkAccess.Internet;
                Connectivity.ConnectionProfiles = new[] { ConnectionProfile.WiFi };
                // On WiFi a full upload two hours old allows a new full upload.
                Assert.Equal(UploadType.fullUpload, await ApiDataHandler.UploadValidation(false));
                ApiDataHandler.LastFullUpload = DateTime.Now.AddMinutes(-5);
                // A full upload five minutes old makes an unforced call skip, while a forced call
                // still uploads in full.
                Assert.Equal(UploadType.INTERVAL_SKIP, await ApiDataHandler.UploadValidation(false));
                Assert.Equal(UploadType.fullUpload, await ApiDataHandler.UploadValidation(true));

                // Metered: within 4 h of a full upload skip, up to 6 h daily, older three days.
                Connectivity.ConnectionProfiles = new[] { ConnectionProfile.Cellular };
                // On cellular, a full upload 3.5 hours old skips unforced and gives a daily upload
                // when forced. At 5 hours it gives a daily upload, and at 7 hours a three-day
                // upload.
                ApiDataHandler.LastFullUpload = DateTime.Now.AddHours(-3.5);
                Assert.Equal(UploadType.INTERVAL_SKIP, await ApiDataHandler.UploadValidation(false));
                Assert.Equal(UploadType.dailyUpload, await ApiDataHandler.UploadValidation(true));
                ApiDataHandler.LastFullUpload = DateTime.Now.AddHours(-5);
                Assert.Equal(UploadType.dailyUpload, await ApiDataHandler.UploadValidation(false));
                ApiDataHandler.LastFullUpload = DateTime.Now.AddHours(-7);
                Assert.Equal(UploadType.simpleThreeDaysUpload, await ApiDataHandler.UploadValidation(false));
                // A 30-minute-old LastUpload skips even though the last full upload is seven hours
                // old, so both times throttle.
                ApiDataHandler.LastUpload = DateTime.Now.AddMinutes(-30);
                Assert.Equal(UploadType.INTERVAL_SKIP, await ApiDataHandler.UploadValidation(false));
            }
            finally
            {
                // Network state goes back to online WiFi, which other tests expect.
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                Connectivity.ConnectionProfiles = new[] { ConnectionProfile.WiFi };
                ApiDataHandler.LastUpload = lastUpload;
                ApiDataHandler.LastFullUpload = lastFull;
            }
        }
    }
}
