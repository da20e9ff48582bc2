using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DormeLia.BLL_APIServices;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.Common.Model;
using SQLite;
using Xamarin.Essentials;
using Xunit;

namespace DormeLia.Tests
{
    /// <summary>
    /// Login, data upload, support request and reference-day reset through the app's own code
    /// against the server replacement, then the server rules those jobs rest on.
    /// </summary>
    public class ServerTests
    {
        private static SQLiteConnection Raw() =>
            new SQLiteConnection(Path.Combine(TestApp.DataFolder, "GeoTracker"), true);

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
            await MainTracker.InitAsync(TestApp.DataFolder);
            ApiConnection.BearerToken = null;
            ApiDataHandler.LastUpload = ApiDataHandler.LastFullUpload = ApiDataHandler.LastLogin = null;
        }

        [Fact]
        public async Task Login_RightPassword_FillsStoresUserAndRefreshesLists()
        {
            await FreshAppAsync();

            var user = await Login.CheckLoginAsync(TestServer.Participant, TestServer.ParticipantPassword, true);

            Assert.Equal(LoginState.ACTIVE, user.Login);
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
            Assert.Equal(3, Rows<ReferenceDate>().Count(d => d.Date > DateTime.Today));
        }
    }
}
