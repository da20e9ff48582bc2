using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using DormeLia.BLL_APIServices;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.Common.Model;
using DormeLia.Common.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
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

        [Fact]
        public async Task Login_WrongPassword_TokenFalse_EvenAfterALogoutWithinTheTokensLifetime()
        {
            await FreshAppAsync();
            Assert.Equal(LoginState.TokenFalse, (await Login.CheckLoginAsync(TestServer.Participant, "not-the-password", true)).Login);

            await Login.CheckLoginAsync(TestServer.Participant, TestServer.ParticipantPassword, true);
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

            Connectivity.NetworkAccess = NetworkAccess.None;
            try
            {
                Assert.Equal(LoginState.NoneInternet, (await Login.CheckLoginAsync(TestServer.Participant, "typed-offline", true)).Login);
            }
            finally
            {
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

            var received = local.Intersect(TestServer.Store.Find(TestServer.Participant).Uploads["GeoPoints"].Keys).ToList();
            Assert.Equal(3, received.Count);
            Assert.Equal(local.Except(received), Rows<GeoPoint>().Select(p => p.Id).OrderBy(i => i));
            Assert.Empty(Rows<BeaconPing>());
        }

        [Fact]
        public async Task SupportRequest_IsStoredAndAnsweredTrue()
        {
            await FreshAppAsync();
            await Login.CheckLoginAsync(TestServer.Participant, TestServer.ParticipantPassword, true);
            var text = "The map stays empty " + Guid.NewGuid();

            Assert.True(await ApiDataHandler.SupportRequestAsync(new SupportFormular
            {
                Username = TestServer.Participant, Name = "Anna", Mail = "anna@example.org", Text = text, SupportDate = DateTime.Now
            }));
            Assert.Contains(TestServer.Store.Find(TestServer.Participant).SupportRequests, r => r.Text == text);
        }

        [Fact]
        public async Task ReferenceDayReset_GivesTheDayAndTwoWeeklyDaysAtTheNextLogin()
        {
            await FreshAppAsync();
            await Login.CheckLoginAsync(TestServer.Admin, TestServer.AdminPassword, true);
            var day = DateTime.Today.AddDays(4);

            Assert.True(await ApiDataHandler.ResetReferenceDayRequestAsync(new ResetReferenceDay
            {
                Id = Login.AppUser.Id, Username = TestServer.Admin, Step = ProjectStep.PeriodStarted, ReferenceDay = day
            }));

            await Login.CheckLoginAsync(TestServer.Admin, TestServer.AdminPassword, false);
            Assert.Equal(new[] { day, day.AddDays(7), day.AddDays(14) },
                Rows<ReferenceDate>().OrderBy(d => d.ReferenceId).Select(d => d.Date));
        }

        private static async Task<string> TokenAsync(string user, string password, string secret = TestServer.ClientSecret)
        {
            using (var http = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Post, TestServer.BaseUrl + "/connect/token")
                {
                    Content = new FormUrlEncodedContent(new Dictionary<string, string>
                        { ["grant_type"] = "password", ["username"] = user, ["password"] = password })
                };
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(TestServer.ClientId + ":" + secret)));
                var response = await http.SendAsync(request);
                var json = JObject.Parse(await response.Content.ReadAsStringAsync());
                return response.IsSuccessStatusCode ? (string)json["access_token"] : (string)json["error"];
            }
        }

        /// <summary>Posts a body as the app serializes it.</summary>
        private static async Task<(HttpStatusCode Status, JObject Body)> PostAsync(string path, string token, object body)
        {
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var content = new StringContent(body as string ?? JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                var response = await http.PostAsync(TestServer.BaseUrl + path, content);
                var text = await response.Content.ReadAsStringAsync();
                return (response.StatusCode, text.StartsWith("{") ? JObject.Parse(text) : null);
            }
        }

        [Fact]
        public async Task Server_AnswersOnlyTheTokensUser_AndFlagsOnlyTheListsItStored()
        {
            await TestServer.EnsureStartedAsync();
            Assert.Equal("invalid_grant", await TokenAsync(TestServer.SecondParticipant, "wrong"));
            Assert.Equal("invalid_grant", await TokenAsync(TestServer.SecondParticipant, TestServer.SecondParticipantPassword, "wrong-secret"));
            var token = await TokenAsync(TestServer.SecondParticipant, TestServer.SecondParticipantPassword);

            Assert.Equal(HttpStatusCode.Unauthorized, (await PostAsync("/api/App/Result", token, new UserLogin { Username = TestServer.Participant })).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, (await PostAsync("/api/App/Login", "", new UserLogin { Username = TestServer.SecondParticipant })).Status);
            Assert.Equal(HttpStatusCode.BadRequest, (await PostAsync("/api/App/Login", token, "{not json")).Status);

            var (status, user) = await PostAsync("/api/App/Result", token, new UserLogin
            {
                Username = TestServer.SecondParticipant,
                UserDevice = new Device { DeviceId = "device-b" },
                GeoPoints = new List<GeoPoint> { new GeoPoint { Id = 1, Latitude = 47.4, Longitude = 8.5, GeoDate = DateTime.Now } },
                Accelerometers = new List<Accelerometer> { new Accelerometer { Id = 1, StdDevX = double.NaN, StartWindow = DateTime.Now } }
            });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal((true, true, false, false, false, false), ((bool)user["GeoPointUploadSuccess"], (bool)user["AccelerometerUploadSuccess"],
                (bool)user["BeaconPingUploadSuccess"], (bool)user["GeoFencePingUploadSuccess"], (bool)user["AppMessagesUploadSuccess"], (bool)user["MotionActivityUploadSuccess"]));
            Assert.Equal((int)LoginState.ACTIVE, (int)user["Login"]);
            Assert.Equal(3, ((JArray)user["ReferenceDays"]).Count);
        }

        [Fact]
        public async Task Server_ProjectState_IsTheFurtherOfSentAndTheReferenceDaysStep()
        {
            await TestServer.EnsureStartedAsync();
            var admin = await TokenAsync(TestServer.Admin, TestServer.AdminPassword);
            var token = await TokenAsync(TestServer.SecondParticipant, TestServer.SecondParticipantPassword);
            async Task<ProjectStep> Send(ProjectStep sent, int dayOffset, bool finished = false) =>
                (ProjectStep)(int)(await PostAsync("/api/App/Login", token, new UserLogin
                {
                    Username = TestServer.SecondParticipant, ProjectState = sent, FinishParticipation = finished,
                    CurrentReferenceDay = DateTime.Today.AddDays(dayOffset)
                })).Body["ProjectState"];

            Assert.Equal(HttpStatusCode.OK, (await PostAsync("/api/App/ResetReferenceDay", admin, new ResetReferenceDay
                { Username = TestServer.SecondParticipant, Step = ProjectStep.GameOver, ReferenceDay = DateTime.Today.AddDays(2) })).Status);
            Assert.Equal(ProjectStep.GameOver, await Send(ProjectStep.GameOver, 2));
            Assert.Equal(ProjectStep.PeriodStarted, await Send(ProjectStep.NotStarted, 2));
            Assert.Equal(ProjectStep.SurveyClosed, await Send(ProjectStep.Participate, 2));
            Assert.Equal(ProjectStep.SurveyClosed, await Send(ProjectStep.PeriodStarted, 1));
            Assert.Equal(ProjectStep.ReferenceDay, await Send(ProjectStep.SurveyClosed, 0));
            Assert.Equal(ProjectStep.ReferenceDay, await Send(ProjectStep.SurveyClosed, -2));
            Assert.Equal(ProjectStep.AfterReferenceDay, await Send(ProjectStep.ReferenceDay, -3));
            Assert.Equal(ProjectStep.Finished, await Send(ProjectStep.Launched, -3));
            Assert.Equal(ProjectStep.Finished, await Send(ProjectStep.PeriodStarted, 5, true));
            Assert.Equal(ProjectStep.Finished, await Send(ProjectStep.Finished, 5));
        }
    }
}
