/*
 * Drives the app end to end: each test runs Phone.dll in a child dotnet process with a data
 * folder, writes line commands to its standard input and ends them with quit. It then checks what
 * the process printed, the SQLite file at Documents/GeoTracker in that folder and what
 * TestServer.Store holds. The WalkedThrough class fixture is shared by every test of the class and
 * caches one folder per user. Run copies that cached folder into a new temporary folder, so each
 * test starts from the same state and never changes the cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DormeLia.Common;
using DormeLia.Common.Model;
using SQLite;
using Xunit;

namespace DormeLia.Tests
{
    /// <summary>
    /// The screen jobs as a person does them: the stand-in phone runs the app as its own process
    /// (its MainApp and MainActivity, as Android starts them) against the study server of this
    /// test process, fed commands; the tests read what it printed, the app's database and what
    /// the server stored. Logged-in, walked-through apps are prepared once per run and each test
    /// starts the phone on a copy.
    /// </summary>
    public class PhoneTests : IClassFixture<PhoneTests.WalkedThrough>
    {
        /// <summary>
        /// This fixture instance is shared by all tests of the class, so a user's login and
        /// walkthrough run only once per test run.
        /// </summary>
        private readonly WalkedThrough _ready;

        /// <summary>
        /// xUnit builds a new instance for each test, so the server is ensured before every test,
        /// and the call blocks because a constructor cannot await.
        /// </summary>
        public PhoneTests(WalkedThrough ready)
        {
            _ready = ready;
            TestServer.EnsureStartedAsync().GetAwaiter().GetResult();
        }

        /// <summary>The login of a new install.</summary>
        private static string[] LogIn(string user, string password) =>
            new[] { "type EditUsername " + user, "type EditPassword " + password, "tap Log in" };

        /// <summary>Consent, verification and the walkthrough; with a denial, the first location request is denied once and granted in the settings.</summary>
        private static IEnumerable<string> WalkThrough(bool denyOnce) =>
            new[] { "tap I agree", "tap Next", "tap Start setup", "tap Next" }
                .Concat(denyOnce ? new[] { "deny", "dialog yes", "allow", "tap Next" } : new[] { "allow" })
                .Concat(new[] { "dialog yes", "allow", "tap Next", "tap Next", "tap Next", "allow", "tap Next", "tap Next", "allow", "tap Next",
                    "tap Next", "allow", "allow", "tap Next", "tap Next", "tap Finish" });

        /// <summary>One app folder per user, logged in and walked through, made on first use.</summary>
        public class WalkedThrough
        {
            /// <summary>
            /// The folders are keyed by user name.
            /// </summary>
            private readonly Dictionary<string, string> _folders = new Dictionary<string, string>();

            /// <summary>
            /// The first call for a user runs a new install through login, the walkthrough and a
            /// screen dump, asserts that the home page was reached and caches the resulting folder.
            /// Later calls return that path.
            /// </summary>
            public string Folder(string user, string password)
            {
                if (!_folders.TryGetValue(user, out var folder))
                {
                    var (output, data) = Run(null, LogIn(user, password).Concat(WalkThrough(false)).Append("screen").ToArray());
                    Assert.Contains("[MainPage]", output);
                    _folders[user] = folder = data;
                }
                return folder;
            }
        }

        /// <summary>
        /// Runs the phone on a copy of the given app folder (none: a new install), types the
        /// commands and quits; returns what it printed and the folder.
        /// </summary>
        private static (string Output, string Data) Run(string from, params string[] commands)
        {
            // The "N" format gives 32 hex digits without hyphens, so each run gets its own folder
            // name.
            var data = Path.Combine(Path.GetTempPath(), "dormelia-phone-" + Guid.NewGuid().ToString("N"));
            // The copy keeps each file's relative path; with no source folder, the phone starts
            // from an empty folder.
            if (from != null)
                foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                {
                    var to = Path.Combine(data, Path.GetRelativePath(from, file));
                    // The subdirectory has to exist before File.Copy can write into it.
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.Copy(file, to);
                }
            // UseShellExecute must be false for standard input and output to be redirected.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            // Phone.dll is loaded from the test's output directory, and the data folder is passed
            // as its argument.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Phone.dll"));
            start.ArgumentList.Add(data);
            using (var phone = Process.Start(start))
            {
                // The added quit makes the phone exit after the last command.
                foreach (var command in commands.Append("quit"))
                    phone.StandardInput.WriteLine(command);
                // All output is read before WaitForExit; waiting first could block if the child
                // filled the output pipe.
                var output = phone.StandardOutput.ReadToEnd();
                // On a timeout or a nonzero exit code, the printed output becomes the failure
                // message.
                Assert.True(phone.WaitForExit(60000), output);
                Assert.True(phone.ExitCode == 0, output);
                return (output, data);
            }
        }

        /// <summary>
        /// Each property returns the cached walked-through folder for that account, made on first
        /// use.
        /// </summary>
        private string Anna => _ready.Folder(TestServer.Participant, TestServer.ParticipantPassword);
        private string Admin => _ready.Folder(TestServer.Admin, TestServer.AdminPassword);

        /// <summary>Each part is printed, in this order.</summary>
        private static void Printed(string output, params string[] parts)
        {
            // Each search starts where the previous match ended, so the parts must appear in the
            // given order without overlapping. For example, with the output "ab cd" and the parts
            // "ab" then "cd", "ab" is found at 0, at becomes 2 and "cd" is found at 3.
            var at = 0;
            foreach (var part in parts)
            {
                var found = output.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(found >= 0, $"\"{part}\" not printed after position {at}:\n{output}");
                at = found + part.Length;
            }
        }

        /// <summary>
        /// This reads the first row of a table in a phone's database; First throws if the table is
        /// empty.
        /// </summary>
        private static T Stored<T>(string data) where T : new()
        {
            using (var db = new SQLiteConnection(Path.Combine(data, "Documents", "GeoTracker"), true))
                return db.Table<T>().First();
        }

        /// <summary>
        /// The admin's reference day and step saved in the admin settings; the page closes once
        /// the server has the reset, with no spinner to wait for, so a person waits a moment.
        /// </summary>
        private static string[] SetDayAndStep(DateTime day, ProjectStep step) =>
            new[] { "tap Administration", $"date 1 {day:yyyy-MM-dd}", $"pick 1 {(int)step}", "tap Save", "wait 1" };

        [Fact]
        public void NewInstall_StartsWithDatabaseUserAndLoginPage()
        {
            // A new install that only dumps the screen.
            var (output, data) = Run(null, "screen");

            Printed(output, "phone: app started", "[LoginPage]");
            using (var db = new SQLiteConnection(Path.Combine(data, "Documents", "GeoTracker"), true))
            {
                Assert.Single(db.Table<User>().ToList());
                var device = db.Table<Device>().Single();
                // The device id in the database equals the text of the .appid file in Documents.
                Assert.Equal(File.ReadAllText(Path.Combine(data, "Documents", ".appid")), device.DeviceId);
                Assert.Equal("Android", device.Platform);
            }
        }

        [Fact]
        public void Login_EmptyFieldsAndWrongPasswordAlert_TheRightOneGoesOnToConsent()
        {
            // The commands tap Log in with empty fields, then log in with a wrong password, then
            // with the right one.
            var (output, data) = Run(null, new[] { "tap Log in" }.Concat(LogIn(TestServer.Participant, "not-the-password"))
                .Concat(LogIn(TestServer.Participant, TestServer.ParticipantPassword)).Append("screen").ToArray());

            // Two failed attempts each raise an alert, and the third leads to the consent page.
            Printed(output, "> tap Log in", "* alert: Login failed", "> tap Log in", "* alert: Login failed", "> tap Log in", "> screen", "[DataProtectionPage]");
            // Everything after the last login tap is free of alerts.
            Assert.DoesNotContain("alert", output.Substring(output.LastIndexOf("> tap Log in", StringComparison.Ordinal)));
            var user = Stored<User>(data);
            Assert.Equal((TestServer.Participant, LoginState.ACTIVE), (user.Username, user.Login));
            // The server stored the same device id as the phone's database.
            Assert.Equal(Stored<Device>(data).DeviceId, TestServer.Store.Find(TestServer.Participant).Device.DeviceId);
            // The password is kept in the phone's secure storage, never in the database file.
            Assert.DoesNotContain(TestServer.ParticipantPassword, System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(data, "Documents", "GeoTracker"))));
        }

        [Fact]
        public void Consent_ThenNotThePersonInvited_EndsOnVerificationFailed()
        {
            // After consenting, the user answers No to the identity question and moves on.
            var (output, data) = Run(null, LogIn(TestServer.Participant, TestServer.ParticipantPassword)
                .Concat(new[] { "tap I agree", "screen", "tap No", "tap Next", "screen" }).ToArray());

            Printed(output, "[VerificationPage]", "Are you Anna?", "[VerificationFailedPage]");
            var user = Stored<User>(data);
            // Consent is saved, and verification stays false.
            Assert.True(user.DataProtectAgrreement);
            Assert.False(user.Verification);
        }

        [Fact]
        public void Walkthrough_ADenialThenEverythingGranted_StartsRecordingAndShowsHome()
        {
            var (output, data) = Run(null, LogIn(TestServer.SecondParticipant, TestServer.SecondParticipantPassword)
                .Concat(WalkThrough(true)).Append("screen").ToArray());

            // The denial, the grant in the settings and the recording notification all come before
            // the home page.
            Printed(output, "* permissions denied", "* permissions granted in the settings", "* notification 10: Study recording active", "[MainPage]");
            Assert.True(Stored<User>(data).InstructionFinished);
        }

        [Fact]
        public void HomeScreen_ShowsTheBoxOfTheStep()
        {
            // Each day is one the server's own state agrees with, so a refresh keeps the step.
            var boxes = new (ProjectStep Step, int Day, string Text)[]
            {
                (ProjectStep.PeriodStarted, 5, "Please answer the questionnaire by"),
                (ProjectStep.SurveyClosed, 5, "Thank you for answering the questionnaire"),
                (ProjectStep.ReferenceDay, 0, "Today is your reference day"),
                (ProjectStep.AfterReferenceDay, -3, "Please check the trips of your reference day"),
                (ProjectStep.Finished, -3, "Thank you for taking part"),
            };

            // For each box, the day and step are set and then the screen is dumped, all in one
            // run.
            var (output, _) = Run(Admin, boxes.SelectMany(b => SetDayAndStep(DateTime.Today.AddDays(b.Day), b.Step).Append("screen")).ToArray());

            // Splitting on "> screen" and skipping the first piece makes screens[i] the output
            // that follows the i-th dump.
            var screens = output.Split("> screen").Skip(1).ToList();
            var shown = boxes.Select(b => b.Text).ToList();
            for (var i = 0; i < shown.Count; i++)
            {
                // Carriage returns are removed so the check works with either line ending.
                Assert.StartsWith("\n[MainPage]", screens[i].Replace("\r", ""));
                // This counts texts whose presence differs from "this is screen i's own text".
                // Zero means screen i shows its own box and none of the others; for i = 2, only
                // "Today is your reference day" appears.
                Assert.True(shown.Where((text, j) => screens[i].Contains(text) != (i == j)).Count() == 0, $"screen {i}:{screens[i]}");
            }
        }

        [Fact]
        public void Questionnaire_C37FinishesAndC31GivesTheReferenceDay()
        {
            // This account has finished the walkthrough but has not yet answered the
            // questionnaire.
            var ben = _ready.Folder(TestServer.SecondParticipant, TestServer.SecondParticipantPassword);

            // The answer 42 shows up as the hidden progress 0.42; C37 then ends participation.
            var (finished, data) = Run(ben, "tap Start questionnaire", "web 42", "screen", "web C37", "screen");

            Printed(finished, "[QuestionnairePage]", "progress (hidden): 0.42", "> web C37", "[MainPage]", "You have ended your participation");
            var server = TestServer.Store.Find(TestServer.SecondParticipant);
            Assert.Equal((true, "C37"), (server.FinishParticipation, server.FinishParticipationText));
            Assert.Equal(ProjectStep.Finished, Stored<User>(data).ProjectState);

            // The second run starts again from the cached folder, before C37, so it checks C31 on
            // its own.
            var (answered, _) = Run(ben, "tap Start questionnaire", "web C31", "screen");

            Printed(answered, "> web C31", "[MainPage]", "Thank you for answering the questionnaire. Your reference day is");
            // The C31 answer marks the server record as participated.
            Assert.True(server.Participated);
        }

        [Fact]
        public void Validation_Done_FinishesTheStudy()
        {
            // The admin is put three days after the reference day and then opens the validation
            // page.
            var (output, data) = Run(Admin, SetDayAndStep(DateTime.Today.AddDays(-3), ProjectStep.AfterReferenceDay)
                .Concat(new[] { "tap Open validation", "screen", "web done", "screen" }).ToArray());

            Printed(output, "[ValidationPage]", "/pages/validation/", "> web done", "[MainPage]", "Thank you for taking part");
            Assert.Equal(ProjectStep.Finished, TestServer.Store.Find(TestServer.Admin).ProjectState);
            Assert.Equal(ProjectStep.Finished, Stored<User>(data).ProjectState);
        }

        [Fact]
        public void Validation_NewDate_ShowsTheNextReferenceDayOrThatNoneIsLeft()
        {
            var today = DateTime.Today;
            // Both cases run the same validation commands and differ only in the reference day
            // that is set.
            var validateNewDate = new[] { "tap Open validation", "web newDate", "screen" };

            // A reference day of today leads to a new day a week later on both the phone and the
            // server.
            var (next, _) = Run(Admin, SetDayAndStep(today, ProjectStep.AfterReferenceDay).Concat(validateNewDate).ToArray());

            Printed(next, "[NewReferenceDay]", "You have a new reference day", today.AddDays(7).ToString("dd.MM.yyyy"));
            Assert.Equal(today.AddDays(7), TestServer.Store.Find(TestServer.Admin).CurrentReferenceDay);

            // A reference day 35 days back leaves no reference day to move to.
            var (noneLeft, _) = Run(Admin, SetDayAndStep(today.AddDays(-35), ProjectStep.AfterReferenceDay).Concat(validateNewDate).ToArray());

            Printed(noneLeft, "[NewReferenceDay]", "There is no reference day left for you");
        }

        [Fact]
        public void Support_RefusesEmptyFieldsAndAnInvalidMail_SendsAGoodRequest()
        {
            // A Guid makes the request text unique on the server.
            var text = "Support " + Guid.NewGuid().ToString("N");
            // The form is sent empty, then with text and an address without "@", then with a valid
            // address; the one-second wait lets the send finish before the screen dump.
            var (output, _) = Run(Anna, "tap Support", "tap Send", "type EditText " + text, "type EditMail anna-at-example.org", "tap Send",
                "type EditMail anna@example.org", "tap Send", "wait 1", "screen");

            // Each bad send raises its own alert, and only the third reaches the sent page.
            Printed(output, "> tap Send", "* alert: Missing input - Please fill in", "> tap Send", "* alert: Missing input - Please enter a valid e-mail address",
                "> tap Send", "[SupportSentPage]");
            // The server request carries the text, the corrected address and the user's name.
            Assert.Contains(TestServer.Store.Find(TestServer.Participant).SupportRequests, r => r.Text == text && r.Mail == "anna@example.org" && r.Name == "Anna");
        }

        [Fact]
        public void Faq_Offline_ShowsTheErrorPage()
        {
            // Turning the network off before opening the FAQ leads to the error page.
            var (output, _) = Run(Anna, "network off", "tap FAQ", "screen");

            Printed(output, "> screen", "[ErrorPage]", "no internet connection");
        }

        [Fact]
        public void InfoButton_OpensTheInfoPage()
        {
            var (output, _) = Run(Anna, "tap InformationCircle", "screen");

            // The info page loads the server's English info page.
            Printed(output, "> screen", "[InfoPage]", $"web: {TestServer.BaseUrl}/pages/info/en");
        }

        [Fact]
        public void FinishParticipation_SendsTheReasonAndEnds()
        {
            // The user confirms, types a reason and ends participation.
            var (output, data) = Run(Anna, "tap End participation", "tap Yes", "tap Next", "type ReasonEditor Moving abroad", "tap End participation", "screen");

            Printed(output, "> screen", "[MainPage]", "You have ended your participation");
            var server = TestServer.Store.Find(TestServer.Participant);
            // The reason reaches the server, and the phone's database records the end of
            // participation.
            Assert.Equal((true, "Moving abroad"), (server.FinishParticipation, server.FinishParticipationText));
            Assert.True(Stored<User>(data).FinishParticipation);
        }

        [Fact]
        public void AdminSettings_ResetReachesTheServer_TokenGoesToTheClipboard()
        {
            // A day two days ahead is set as the admin's reference day.
            var day = DateTime.Today.AddDays(2);
            var (output, _) = Run(Admin, SetDayAndStep(day, ProjectStep.ReferenceDay).Concat(new[] { "tap Administration", "tap Copy token" }).ToArray());

            var server = TestServer.Store.Find(TestServer.Admin);
            Assert.Equal(ProjectStep.ReferenceDay, server.ProjectState);
            // The server has three reference days, a week apart, starting at the chosen day.
            Assert.Equal(new[] { day, day.AddDays(7), day.AddDays(14) }, server.ReferenceDays.Select(d => d.Date));
            // The token is the text after "* clipboard: " up to the end of that line.
            var token = output.Split("* clipboard: ")[1].Split('\n')[0].Trim();
            // The copied token resolves to the same server record as the admin's.
            Assert.Same(server, TestServer.Store.UserOfToken(token));
        }

        [Fact]
        public void Beacon_InAndOutOfSight_ReachesTheServerAsEnterAndRegionExit()
        {
            // The app watches the beacon regions once its job has run after the start (the first
            // run is skipped); it ranges a region for twice its fetch interval (5 s) after entering.
            const string uuid = "f7826da6-4fa2-4e98-8024-bc5b71e0893e", beacon = uuid + " 100 1";
            // Two jobs are needed because the first is skipped. The 11-second wait exceeds twice
            // the 5-second interval, so ranging ends before the beacon goes out of sight; the last
            // job and wait let the exit reach the server.
            var (output, _) = Run(Anna, "job", "job", "beacon " + beacon, "wait 11", "beacon off " + beacon, "wait 1", "job", "wait 2");

            Printed(output, "> beacon off", "> job");
            // The pings are read from the server's uploads stored under "BeaconPings".
            var pings = TestServer.Store.Find(TestServer.Participant).Uploads["BeaconPings"].Values.Cast<BeaconPing>().ToList();
            Assert.Contains(pings, p => p.Type == BeaconPingType.Enter && p.Minor == 1 && p.Major == 100);
            Assert.Contains(pings, p => p.Type == BeaconPingType.Exitwithoutminor && p.Uuid == uuid);
        }
    }
}
