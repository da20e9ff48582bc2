/*
 * Drives the app's login, upload and reference-day reset code against the in-process study server,
 * then checks both the returned user and the rows left in the app's SQLite database. Every test
 * starts with FreshAppAsync, which starts the server once, fakes a Wi-Fi connection and empties
 * the stored user, lists, token and timestamps. Raw and Rows read the database directly rather
 * than through DbHandler, so assertions see what was persisted. Static state such as Connectivity
 * and TakeFullUpload is changed inside try blocks and restored in finally, so a failing assertion
 * does not leak it into later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DormeLia.BLL_APIServices;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.Common.Model;
using DormeLia.Common.Models;
using SQLite;
using Xamarin.Essentials;
using Xunit;

namespace DormeLia.Tests
{
    /// <summary>
    /// Login, data upload and reference-day reset through the app's own code against the server
    /// replacement.
    /// </summary>
    public class ServerTests
    {
        /// <summary>
        /// Opens its own connection to the app's database file; the true argument makes sqlite-net
        /// store and read DateTime columns as ticks.
        /// </summary>
        private static SQLiteConnection Raw() =>
            new SQLiteConnection(Path.Combine(TestApp.DataFolder, "GeoTracker"), true);

        /// <summary>
        /// The connection is disposed before returning, so each call reads the table afresh.
        /// </summary>
        private static List<T> Rows<T>() where T : new()
        {
            using (var db = Raw())
            {
                return db.Table<T>().ToList();
            }
        }

        /// <summary>
        /// A freshly installed app on Wi-Fi: no stored user, lists or token, the server running.
        /// </summary>
        private static async Task FreshAppAsync()
        {
            await TestServer.EnsureStartedAsync();
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            Connectivity.ConnectionProfiles = new[] { ConnectionProfile.WiFi };
            // Initialising first gives the deletes below the app's database to work on.
            await MainTracker.InitAsync(TestApp.DataFolder);
            using (var db = Raw())
            {
                db.DeleteAll<User>();
                db.DeleteAll<Device>();
                db.DeleteAll<ReferenceDate>();
                db.DeleteAll<GeoRegion>();
                db.DeleteAll<BeaconRegion>();
                db.DeleteAll<AppString>();
                db.DeleteAll<LocationParameter>();
            }
            // Initialises again after the wipe, so the app starts from the emptied tables.
            await MainTracker.InitAsync(TestApp.DataFolder);
            // Clearing the token and the last upload and login times keeps an earlier test's
            // session from carrying over.
            ApiConnection.BearerToken = null;
            ApiDataHandler.LastUpload = ApiDataHandler.LastFullUpload = ApiDataHandler.LastLogin = null;
        }

        [Fact]
        public async Task Login_RightPassword_FillsStoresUserAndRefreshesLists()
        {
            await FreshAppAsync();

            var user = await Login.CheckLoginAsync(TestServer.Participant, TestServer.ParticipantPassword, true);

            Assert.Equal(LoginState.ACTIVE, user.Login);
            // Id 101 and the fetch interval of 5 come from the server's user data for the
            // participant.
            Assert.Equal(101, user.Id);
            Assert.StartsWith(TestServer.BaseUrl + "/pages/", user.QuestionnaireUrl);
            Assert.True(user.SaveSensorData);
            Assert.Equal(5, user.FetchIntervall);
            Assert.True(user.CurrentReferenceDay > DateTime.Today);

            var stored = await DbHandler.GetUserAsync();
            Assert.Equal((TestServer.Participant, TestServer.ParticipantPassword, LoginState.ACTIVE, 101),
                (stored.Username, stored.Password, stored.Login, stored.Id));
            Assert.Equal(new[] { 1, 2, 3, 4 }, Rows<GeoRegion>().Select(r => r.Id).OrderBy(i => i));
            Assert.Equal(2, Rows<BeaconRegion>().Count);
            Assert.Equal(14, Rows<AppString>().Count);
            Assert.Equal(TestServer.BaseUrl + "/pages/info/en", await AppStringHelper.GetTextStringAsync("InfoUrl", "en"));
            var parameters = Rows<LocationParameter>();
            Assert.Equal(6, parameters.Count);
            Assert.Single(parameters, p => p.IsDefault);
            // Only future dates are counted: a successful login must leave three reference dates
            // after today.
            Assert.Equal(3, Rows<ReferenceDate>().Count(d => d.Date > DateTime.Today));
        }

        [Fact]
        public async Task Login_WrongPassword_TokenFalse_EvenAfterALogoutWithinTheTokensLifetime()
        {
            await FreshAppAsync();
            Assert.Equal(LoginState.TokenFalse, (await Login.CheckLoginAsync(TestServer.Participant, "not-the-password", true)).Login);

            await Login.CheckLoginAsync(TestServer.Participant, TestServer.ParticipantPassword, true);
            // After logout the token from the right login may still be valid, yet a wrong password
            // must still fail and must not overwrite the stored one.
            await Login.Logout();
            Assert.Equal(LoginState.TokenFalse, (await Login.CheckLoginAsync(TestServer.Participant, "not-the-password", true)).Login);
            Assert.Equal(TestServer.ParticipantPassword, (await DbHandler.GetUserAsync()).Password);
        }

        [Fact]
        public async Task Login_WithoutNetwork_NoneInternet_StoresNoUnverifiedCredentials()
        {
            await FreshAppAsync();
            await Login.CheckLoginAsync(TestServer.Participant, TestServer.ParticipantPassword, true);
            await Login.Logout();

            // Offline, the typed password cannot be verified, so the stored user must keep the
            // earlier verified password with state NotLoggedIn.
            Connectivity.NetworkAccess = NetworkAccess.None;
            try
            {
                Assert.Equal(LoginState.NoneInternet, (await Login.CheckLoginAsync(TestServer.Participant, "typed-offline", true)).Login);
            }
            finally
            {
                // Restored in finally so later tests are not left offline if the assertion throws.
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            }

            var stored = await DbHandler.GetUserAsync();
            Assert.Equal((TestServer.ParticipantPassword, LoginState.NotLoggedIn), (stored.Password, stored.Login));
        }

        [Fact]
        public async Task DataUpload_DeletesExactlyTheRowsTheServerStored()
        {
            await FreshAppAsync();
            await Login.CheckLoginAsync(TestServer.Participant, TestServer.ParticipantPassword, true);
            using (var db = Raw())
            {
                db.DeleteAll<GeoPoint>();
                db.DeleteAll<BeaconPing>();
            }
            // Five fixes; the last one stored carries the earliest time (a fix delivered late).
            var start = DateTime.Now.AddHours(-2);
            foreach (var minutes in new[] { 10, 20, 30, 40, 0 })
                await DbHandler.InsertAsync(new GeoPoint { Latitude = 47.37, Longitude = 8.54, GeoDate = start.AddMinutes(minutes) });
            await DbHandler.InsertAsync(new BeaconPing { Identifier = "1", Uuid = "f7826da6-4fa2-4e98-8024-bc5b71e0893e", PingDate = start });
            var local = Rows<GeoPoint>().Select(p => p.Id).ToList();

            var take = ApiDataHandler.TakeFullUpload;
            // Limits the upload to three points, so two of the five must stay behind.
            ApiDataHandler.TakeFullUpload = 3;
            try
            {
                var user = await ApiDataHandler.DataUploadAsync(Login.AppUser, true);
                Assert.True(user.GeoPointUploadSuccess && user.BeaconPingUploadSuccess);
            }
            finally
            {
                ApiDataHandler.TakeFullUpload = take;
            }

            // Intersecting with local ids ignores anything else the server holds for this user;
            // e.g. 5 local, 3 received, so exactly the other 2 ids must remain in the table.
            var received = local.Intersect(TestServer.Store.Find(TestServer.Participant).Uploads["GeoPoints"].Keys).ToList();
            Assert.Equal(3, received.Count);
            Assert.Equal(local.Except(received), Rows<GeoPoint>().Select(p => p.Id).OrderBy(i => i));
            // The single beacon ping falls under no limit here, so its table must be empty.
            Assert.Empty(Rows<BeaconPing>());
        }

        [Fact]
        public async Task ReferenceDayReset_GivesTheDayAndTwoWeeklyDaysAtTheNextLogin()
        {
            await FreshAppAsync();
            // Logs in as the admin, whose id is then sent with the reset request.
            await Login.CheckLoginAsync(TestServer.Admin, TestServer.AdminPassword, true);
            var day = DateTime.Today.AddDays(4);

            Assert.True(await ApiDataHandler.ResetReferenceDayRequestAsync(new ResetReferenceDay
            {
                Id = Login.AppUser.Id, Username = TestServer.Admin, Step = ProjectStep.PeriodStarted, ReferenceDay = day
            }));

            // A second login fetches the reference dates again from the server.
            await Login.CheckLoginAsync(TestServer.Admin, TestServer.AdminPassword, false);
            // With day = today + 4 the stored dates, in ReferenceId order, must be today + 4, + 11
            // and + 18.
            Assert.Equal(new[] { day, day.AddDays(7), day.AddDays(14) },
                Rows<ReferenceDate>().OrderBy(d => d.ReferenceId).Select(d => d.Date));
        }
    }
}
