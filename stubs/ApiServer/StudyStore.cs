// Replacement for the study's backend: its data and rules. The study (clients, users,
// regions, app strings, location parameters, reference-day offsets, pages) is read
// from the data file; tokens and everything the app sends are kept in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using DormeLia.Common;
using DormeLia.Common.Model;

namespace DormeLia.ApiServer
{
    /// <summary>
    /// The data file: clients and users, and what every user gets unless a row names another.
    /// </summary>
    public class StudyData
    {
        public List<OAuthClient> Clients { get; set; } = new List<OAuthClient>();
        public int TokenLifetimeSeconds { get; set; } = 10800;
        public List<int> ReferenceDayOffsets { get; set; } = new List<int>();
        public List<StudyUser> Users { get; set; } = new List<StudyUser>();
        public List<GeoRegion> GeoRegions { get; set; } = new List<GeoRegion>();
        public List<BeaconRegion> BeaconRegions { get; set; } = new List<BeaconRegion>();
        public List<AppString> AppStrings { get; set; } = new List<AppString>();
        public List<LocationParameter> LocationParameters { get; set; } = new List<LocationParameter>();
        public Dictionary<string, Dictionary<string, string>> Pages { get; set; } = new Dictionary<string, Dictionary<string, string>>();
    }

    public class OAuthClient
    {
        public string ClientId { get; set; }
        public string Secret { get; set; }
    }

    /// <summary>
    /// One account of the data file. Settings are sent as they stand (SaveSensorData,
    /// FetchIntervall, Heading*, ...); ReferenceDayOffsets replace the study's.
    /// </summary>
    public class StudyUser
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Role { get; set; } = "user";
        public bool Active { get; set; } = true;
        public string Name { get; set; }
        public int YearOfBirth { get; set; }
        public string QuestionnaireUrl { get; set; }
        public List<int> ReferenceDayOffsets { get; set; }
        public JsonObject Settings { get; set; }
    }

    /// <summary>
    /// The body of Login and Result. The app sends its UserLogin, whose device is an
    /// interface; here it is the concrete Device.
    /// </summary>
    public class LoginBody
    {
        public string Username { get; set; }
        public ProjectStep ProjectState { get; set; }
        public bool FinishParticipation { get; set; }
        public string FinishParticipationText { get; set; }
        public Device UserDevice { get; set; }
        public List<BeaconPing> BeaconPings { get; set; }
        public List<GeofencePing> GeofencePings { get; set; }
        public List<GeoPoint> GeoPoints { get; set; }
        public List<AppMessageInfo> AppMessages { get; set; }
        public List<MotionActivity> MotionActivities { get; set; }
        public List<Accelerometer> Accelerometers { get; set; }
        public string DeviceLanguage { get; set; }
        public DateTime? CurrentReferenceDay { get; set; }
    }

    public class SupportBody
    {
        public string Username { get; set; }
        public string Name { get; set; }
        public string Mail { get; set; }
        public string Text { get; set; }
        public DateTime SupportDate { get; set; }
    }

    public class ResetBody
    {
        public string Username { get; set; }
        public ProjectStep Step { get; set; }
        public DateTime ReferenceDay { get; set; }
    }

    /// <summary>
    /// The answer of Login and Result: the full user as the app reads it; the user's
    /// settings are added beside these fields.
    /// </summary>
    public class UserReply
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public LoginState Login { get; set; }
        public ProjectStep ProjectState { get; set; }
        public string Name { get; set; }
        public int YearOfBirth { get; set; }
        public string QuestionnaireUrl { get; set; }
        public bool FinishParticipation { get; set; }
        public string FinishParticipationText { get; set; }
        public DateTime? CurrentReferenceDay { get; set; }
        public Device UserDevice { get; set; }
        public List<ReferenceDate> ReferenceDays { get; set; }
        public List<GeoRegion> GeoRegions { get; set; }
        public List<BeaconRegion> BeaconRegions { get; set; }
        public List<AppString> AppStrings { get; set; }
        public List<LocationParameter> LocationParameters { get; set; }
        public bool GeoPointUploadSuccess { get; set; }
        public bool BeaconPingUploadSuccess { get; set; }
        public bool GeoFencePingUploadSuccess { get; set; }
        public bool AppMessagesUploadSuccess { get; set; }
        public bool MotionActivityUploadSuccess { get; set; }
        public bool AccelerometerUploadSuccess { get; set; }
    }

    /// <summary>
    /// What the server holds for one user while it runs.
    /// </summary>
    public class UserState
    {
        public StudyUser Account { get; set; }
        public bool IsAdmin => string.Equals(Account.Role, "admin", StringComparison.OrdinalIgnoreCase);
        public Device Device { get; set; }
        public Dictionary<string, Dictionary<int, object>> Uploads { get; } = new Dictionary<string, Dictionary<int, object>>();
        public List<SupportBody> SupportRequests { get; } = new List<SupportBody>();
        public List<ReferenceDate> ReferenceDays { get; set; }
        public DateTime? CurrentReferenceDay { get; set; }
        public ProjectStep ProjectState { get; set; }
        public bool Participated { get; set; }
        public bool RestartPending { get; set; }
        public bool FinishParticipation { get; set; }
        public string FinishParticipationText { get; set; }
        public string DeviceLanguage { get; set; }
    }

    public class StudyStore
    {
        /// <summary>
        /// Bodies and the data file: any case, enums by number or name, comments, NaN.
        /// </summary>
        public static readonly JsonSerializerOptions ReadOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>
        /// Answers: the app's own names, enums as numbers, nulls left out (the app keeps its defaults).
        /// </summary>
        public static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        private readonly StudyData _data;
        private readonly Dictionary<string, UserState> _users = new Dictionary<string, UserState>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, (UserState User, DateTime Expires)> _tokens = new ConcurrentDictionary<string, (UserState, DateTime)>();

        public StudyStore(string dataFile)
        {
            _data = JsonSerializer.Deserialize<StudyData>(File.ReadAllText(dataFile), ReadOptions);
            foreach (var region in _data.GeoRegions.Where(r => string.IsNullOrEmpty(r.Identifier)))
            {
                // The app compares the identifier with the id's text on every refresh.
                region.Identifier = region.Id.ToString();
            }

            foreach (var account in _data.Users)
            {
                var offsets = account.ReferenceDayOffsets ?? _data.ReferenceDayOffsets;
                _users[account.Username] = new UserState
                {
                    Account = account,
                    ReferenceDays = offsets.Select((o, i) => new ReferenceDate { ReferenceId = i + 1, Date = Day(DateTime.Today.AddDays(o)) }).ToList()
                };
            }
        }

        public int TokenLifetimeSeconds => _data.TokenLifetimeSeconds;

        public UserState Find(string username) =>
            username != null && _users.TryGetValue(username, out var user) ? user : null;

        /// <summary>
        /// A random token for a known client and the right password, else null.
        /// </summary>
        public string IssueToken(string clientId, string secret, string username, string password)
        {
            var user = Find(username);
            if (user == null || user.Account.Password != password ||
                !_data.Clients.Any(c => c.ClientId == clientId && c.Secret == secret))
                return null;

            var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            _tokens[token] = (user, DateTime.Now.AddSeconds(TokenLifetimeSeconds));
            return token;
        }

        public UserState UserOfToken(string token) =>
            token != null && _tokens.TryGetValue(token, out var entry) && entry.Expires > DateTime.Now ? entry.User : null;

        /// <summary>
        /// Stores the device and every list sent, and answers the full user with a flag set
        /// for each list that was stored.
        /// </summary>
        public JsonObject Account(UserState user, LoginBody body, string baseUrl, out string stored)
        {
            lock (user)
            {
                var log = new StringBuilder();
                bool Keep<T>(string name, List<T> rows, Func<T, int> id)
                {
                    if (rows == null)
                        return false;
                    if (!user.Uploads.TryGetValue(name, out var kept))
                        user.Uploads[name] = kept = new Dictionary<int, object>();
                    foreach (var row in rows)
                        kept[id(row)] = row;
                    log.Append($" {name}={rows.Count}");
                    return true;
                }

                if (body.UserDevice != null)
                    user.Device = body.UserDevice;
                var reply = new UserReply
                {
                    GeoPointUploadSuccess = Keep("GeoPoints", body.GeoPoints, r => r.Id),
                    BeaconPingUploadSuccess = Keep("BeaconPings", body.BeaconPings, r => r.Id),
                    GeoFencePingUploadSuccess = Keep("GeofencePings", body.GeofencePings, r => r.Id),
                    AppMessagesUploadSuccess = Keep("AppMessages", body.AppMessages, r => r.Id),
                    MotionActivityUploadSuccess = Keep("MotionActivities", body.MotionActivities, r => r.Id),
                    AccelerometerUploadSuccess = Keep("Accelerometers", body.Accelerometers, r => r.Id)
                };
                stored = log.Length == 0 ? "" : " stored" + log;

                user.ProjectState = body.ProjectState;
                user.Participated |= body.ProjectState == ProjectStep.Participate;
                user.FinishParticipation = body.FinishParticipation;
                user.FinishParticipationText = body.FinishParticipationText;
                user.DeviceLanguage = body.DeviceLanguage;
                if (body.CurrentReferenceDay != null)
                    user.CurrentReferenceDay = Day(body.CurrentReferenceDay.Value);

                var account = user.Account;
                reply.Id = account.Id;
                reply.Username = account.Username;
                reply.Login = !account.Active ? LoginState.INACTIVE : user.IsAdmin ? LoginState.Admin : LoginState.ACTIVE;
                reply.ProjectState = State(user, body);
                reply.Name = account.Name;
                reply.YearOfBirth = account.YearOfBirth;
                reply.QuestionnaireUrl = Absolute(account.QuestionnaireUrl, baseUrl)?.Replace("{user}", WebUtility.UrlEncode(account.Username));
                reply.FinishParticipation = user.FinishParticipation;
                reply.FinishParticipationText = user.FinishParticipationText;
                reply.CurrentReferenceDay = user.CurrentReferenceDay;
                reply.UserDevice = user.Device;
                reply.ReferenceDays = user.ReferenceDays.ToList();
                reply.GeoRegions = _data.GeoRegions.Where(r => Mine(r.Username, account)).ToList();
                reply.BeaconRegions = _data.BeaconRegions.Where(r => Mine(r.Username, account)).ToList();
                reply.AppStrings = _data.AppStrings.Select(s => new AppString { Id = s.Id, Language = s.Language, Text = Absolute(s.Text, baseUrl) }).ToList();
                reply.LocationParameters = _data.LocationParameters;

                var json = JsonSerializer.SerializeToNode(reply, WriteOptions).AsObject();
                foreach (var setting in account.Settings ?? new JsonObject())
                    json[setting.Key] = setting.Value?.DeepClone();
                return json;
            }
        }

        /// <summary>
        /// The sent state or the one the reference day gives, whichever is further: before the
        /// day PeriodStarted (SurveyClosed once Participate was sent), the day to +2 ReferenceDay,
        /// from +3 AfterReferenceDay; Launched or a finished participation gives Finished. After
        /// a reset to GameOver the next answer is GameOver, which restarts the app's project.
        /// </summary>
        private static ProjectStep State(UserState user, LoginBody body)
        {
            if (user.RestartPending)
            {
                user.RestartPending = false;
                return ProjectStep.GameOver;
            }

            var today = DateTime.Today;
            var day = user.CurrentReferenceDay ?? user.ReferenceDays.Where(d => d.Date >= today).Select(d => (DateTime?)d.Date).Min();
            ProjectStep derived;
            if (body.ProjectState == ProjectStep.Launched || body.FinishParticipation)
                derived = ProjectStep.Finished;
            else if (day == null)
                derived = body.ProjectState;
            else if (today < day.Value.Date)
                derived = user.Participated ? ProjectStep.SurveyClosed : ProjectStep.PeriodStarted;
            else if (today <= day.Value.Date.AddDays(2))
                derived = ProjectStep.ReferenceDay;
            else
                derived = ProjectStep.AfterReferenceDay;

            return body.ProjectState > derived ? body.ProjectState : derived;
        }

        public void Support(UserState user, SupportBody body)
        {
            lock (user)
            {
                body.Username = user.Account.Username;
                user.SupportRequests.Add(body);
            }
        }

        /// <summary>
        /// The step and reference days 1, 2, 3 on the day, a week and two weeks after it, as
        /// the app's admin settings write them.
        /// </summary>
        public void Reset(UserState user, ResetBody body)
        {
            lock (user)
            {
                var day = Day(body.ReferenceDay);
                user.ProjectState = body.Step;
                user.RestartPending = body.Step == ProjectStep.GameOver;
                user.ReferenceDays = new[] { 0, 7, 14 }.Select((o, i) => new ReferenceDate { ReferenceId = i + 1, Date = day.AddDays(o) }).ToList();
                user.CurrentReferenceDay = day;
                user.Participated = false;
                user.FinishParticipation = false;
                user.FinishParticipationText = null;
            }
        }

        /// <summary>
        /// A page of the data file in the language asked for (else German, the app's fallback).
        /// </summary>
        public string Page(string name, string language, string user)
        {
            if (name == null || !_data.Pages.TryGetValue(name, out var texts))
                return null;
            if (!texts.TryGetValue(language ?? "", out var body) && !texts.TryGetValue("de", out body))
                return null;
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>DormeLia</title></head><body>"
                + body.Replace("{user}", WebUtility.HtmlEncode(user ?? "")) + "</body></html>";
        }

        private static bool Mine(string owner, StudyUser account) =>
            string.IsNullOrEmpty(owner) || string.Equals(owner, account.Username, StringComparison.OrdinalIgnoreCase);

        private static string Absolute(string url, string baseUrl) =>
            url != null && url.StartsWith("/") ? baseUrl + url : url;

        /// <summary>
        /// Dates go out without a zone, so the app reads them as its own local days.
        /// </summary>
        private static DateTime Day(DateTime value) => DateTime.SpecifyKind(value.Date, DateTimeKind.Unspecified);
    }
}
