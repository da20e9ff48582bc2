using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using DormeLia.BLL_APIServices;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.Common.Interface;
using DormeLia.Common.Model;
using DormeLia.DependancyInterfaces;
using DormeLia.ViewModels;
using DormeLia.ViewModels.Root;
using DormeLia.Views;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Device = DormeLia.Common.Model.Device;

namespace DormeLia.Tests
{
    /// <summary>
    /// The Forms app (001) on the headless Forms platform, started as MainActivity starts it:
    /// Forms.Init, then LoadApplication(new App()). Pages are driven on the main-thread queue;
    /// alerts are answered through the "Xamarin.SendAlert" message.
    /// </summary>
    public class FormsTests
    {
        private static readonly ResourceManager Strings = new ResourceManager("DormeLia.Resx.AppResources", typeof(App).Assembly);
        private static readonly List<AlertArguments> Alerts = new List<AlertArguments>();
        private static Fake _permissions;
        private static Fake _tracking;
        private static HostActivity _activity;

        /// <summary>The part of MainActivity that hosts Forms.</summary>
        private class HostActivity : FormsAppCompatActivity
        {
            public void Load(Xamarin.Forms.Application app) => LoadApplication(app);
        }

        /// <summary>
        /// A stand-in for a platform service of 002: answers from a table, records calls.
        /// </summary>
        public class Fake : DispatchProxy
        {
            public readonly Dictionary<string, object> Answers = new Dictionary<string, object>();
            public readonly List<(string Name, object[] Args)> Calls = new List<(string, object[])>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                lock (Calls)
                    Calls.Add((method.Name, args));
                var type = method.ReturnType;
                var result = Answers.TryGetValue(method.Name.Replace("get_", ""), out var answer) ? answer
                    : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>) ? null
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                if (type == typeof(Task))
                    return Task.CompletedTask;
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    var inner = type.GetGenericArguments()[0];
                    return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(inner)
                        .Invoke(null, new[] { result ?? (inner.IsValueType ? Activator.CreateInstance(inner) : null) });
                }
                return result;
            }
        }

        private static Fake Register<T>() where T : class
        {
            var service = DispatchProxy.Create<T, Fake>();
            DependencyService.RegisterSingleton(service);
            return (Fake)(object)service;
        }

        /// <summary>
        /// Starts Forms and the App once per test process, with 002's platform services replaced by
        /// fakes: location, device location and notifications granted.
        /// </summary>
        private static void StartApp()
        {
            GrantAll();
            if (_activity != null)
                return;

            Register<ILocalize>().Answers["GetCurrentCultureInfo"] = new CultureInfo("en");
            Register<IBadgeCount>();
            _permissions = Register<IPermissionChecker>();
            _tracking = Register<ITrackingService>();
            GrantAll();
            MessagingCenter.Subscribe<Page, AlertArguments>(Alerts, Page.AlertSignalName, (page, alert) =>
            {
                Alerts.Add(alert);
                alert.SetResult(false);
            });

            _activity = new HostActivity();
            Forms.Init(_activity, null);
            OnMain(() => _activity.Load(new App()));
        }

        private static void GrantAll()
        {
            if (_permissions == null)
                return;
            _permissions.Answers["IsLocationPermissionGrantedDetail"] = LocationStateAndroidDetail.AllPermissionsGranted;
            _permissions.Answers["IsGeneralLocationSettingGranted"] = true;
            _permissions.Answers["PushState"] = PushStateApp.Allowed;
        }

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        private static void OnMain(Action action)
        {
            var done = false;
            MainLooper.Post(() => { action(); done = true; });
            Assert.True(MainLooper.RunUntil(() => done, TimeSpan.FromSeconds(30)));
        }

        /// <summary>Runs the main thread until the condition holds.</summary>
        private static void RunUntil(Func<bool> condition, string what) =>
            Assert.True(MainLooper.RunUntil(condition, TimeSpan.FromSeconds(30)), "timed out waiting for " + what);

        private static Page Root => ((NavigationPage)Xamarin.Forms.Application.Current.MainPage).RootPage;

        private static string Text(string key) => Strings.GetString(key);

        private static void Tap(Page page, string key) =>
            OnMain(() => page.Descendants().OfType<Button>().Single(b => b.Text == Text(key)).SendClicked());

        private static SQLiteConnection Raw() => new SQLiteConnection(Path.Combine(TestApp.DataFolder, "GeoTracker"), true);

        /// <summary>
        /// The app's user as the app has it after the start (no user stored: a new one), with the
        /// server running and the phone online.
        /// </summary>
        private static async Task<IUser> StartedUserAsync(bool newInstall)
        {
            await TestServer.EnsureStartedAsync();
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            Connectivity.ConnectionProfiles = new[] { ConnectionProfile.WiFi };
            await MainTracker.InitAsync(TestApp.DataFolder);
            if (newInstall)
            {
                using (var db = Raw())
                {
                    db.DeleteAll<User>();
                    db.DeleteAll<Device>();
                }
                await MainTracker.InitAsync(TestApp.DataFolder);
                ApiConnection.BearerToken = null;
            }
            return Login.AppUser;
        }

        /// <summary>
        /// A user past login, consent, verification and the walkthrough, at the given step. No
        /// user name, so the home screen's background login has nothing to send.
        /// </summary>
        private static async Task<IUser> ReadyUserAsync(ProjectStep step)
        {
            var user = await StartedUserAsync(false);
            Ready(user, step);
            StartApp();
            return user;
        }

        private static void Ready(IUser user, ProjectStep step)
        {
            user.Login = LoginState.ACTIVE;
            user.Username = null;
            user.DataProtectAgrreement = true;
            user.Verification = true;
            user.InstructionFinished = true;
            user.ProjectState = step;
            user.FinishParticipation = false;
            user.CurrentReferenceDay = DateTime.Today.AddDays(5);
            user.ReferenceDayChangeShow = ReferenceDayChange.None;
            GrantAll();
        }

        [Fact]
        public async Task AppNavigation_ChoosesThePageTheUsersStateCallsFor()
        {
            var user = await ReadyUserAsync(ProjectStep.SurveyClosed);
            var cases = new (string Case, Action Set, Type Page)[]
            {
                ("not logged in", () => user.Login = LoginState.NotLoggedIn, typeof(LoginPage)),
                ("no consent", () => user.DataProtectAgrreement = false, typeof(DataProtectionPage)),
                ("not verified", () => user.Verification = false, typeof(VerificationPage)),
                ("walkthrough not finished", () => user.InstructionFinished = false, typeof(WalkthroughAndroidPage)),
                ("background location missing", () => _permissions.Answers["IsLocationPermissionGrantedDetail"] = LocationStateAndroidDetail.NoBackgroundPermission, typeof(PermissionPage)),
                ("device location off", () => _permissions.Answers["IsGeneralLocationSettingGranted"] = false, typeof(PermissionPage)),
                ("notifications blocked", () => _permissions.Answers["PushState"] = PushStateApp.Blocked, typeof(PermissionPage)),
                ("permission missing after the reference day", () =>
                {
                    _permissions.Answers["PushState"] = PushStateApp.Blocked;
                    user.ProjectState = ProjectStep.AfterReferenceDay;
                }, typeof(MainPage)),
                ("new reference day to show", () => user.ReferenceDayChangeShow = ReferenceDayChange.Show, typeof(NewReferenceDay)),
                ("all done", () => { }, typeof(MainPage)),
            };

            foreach (var c in cases)
            {
                Ready(user, ProjectStep.SurveyClosed);
                c.Set();
                OnMain(NavigationHelper.AppNavigation);
                Assert.True(c.Page == Root.GetType(), $"{c.Case}: {Root.GetType().Name}");
            }

            Login.AppUser = new User();
            OnMain(NavigationHelper.AppNavigation);
            Assert.IsType<LoginPage>(Root);
            Login.AppUser = user;
        }

        [Fact]
        public async Task LoginPage_EmptyFieldOrWrongPasswordGiveTheAlert_AGoodLoginMovesOn()
        {
            await StartedUserAsync(true);
            StartApp();
            OnMain(NavigationHelper.AppNavigation);
            var page = Assert.IsType<LoginPage>(Root);
            Alerts.Clear();

            Tap(page, "StringLogin");
            RunUntil(() => Alerts.Count == 1, "the empty-field alert");
            Assert.Equal(Text("StringMsgLoginFalseTitle"), Alerts[0].Title);

            page.FindByName<Entry>("EditUsername").Text = TestServer.Participant;
            page.FindByName<Entry>("EditPassword").Text = "not-the-password";
            Tap(page, "StringLogin");
            RunUntil(() => Alerts.Count == 2, "the wrong-password alert");
            Assert.Equal(Text("StringMsgLoginFalseBody"), Alerts[1].Message);
            Assert.Same(page, Root);
            Assert.Empty(Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack);

            page.FindByName<Entry>("EditPassword").Text = TestServer.ParticipantPassword;
            Tap(page, "StringLogin");
            RunUntil(() => Root is DataProtectionPage, "the consent page");
            Assert.Equal(2, Alerts.Count);
            Assert.Equal(LoginState.ACTIVE, Login.AppUser.Login);
            Assert.Contains(_tracking.Calls, c => c.Name == "RefreshLocationValues" && c.Args[0] is List<LocationParameter> l && l.Count == 6);
        }

        [Fact]
        public async Task SupportPage_RefusesAnEmptyFieldOrInvalidMail_SendsAGoodOneThenShowsTheSentPage()
        {
            var user = await ReadyUserAsync(ProjectStep.SurveyClosed);
            user.Username = TestServer.Participant;
            user.Password = TestServer.ParticipantPassword;
            user.Name = "Anna";
            OnMain(() => Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new SupportPage()));
            var page = Assert.IsType<SupportPage>(Root);
            Assert.Equal("Anna", page.FindByName<Entry>("EditName").Text);
            Alerts.Clear();

            page.FindByName<Editor>("EditText").Text = "The app asks for my password again.";
            Tap(page, "SupportButtonText");
            RunUntil(() => Alerts.Count == 1, "the empty-field alert");
            Assert.Equal(Text("StringSupportMsgEmptyFieldText"), Alerts[0].Message);

            page.FindByName<Entry>("EditMail").Text = "anna-at-example.org";
            Tap(page, "SupportButtonText");
            RunUntil(() => Alerts.Count == 2, "the invalid-mail alert");
            Assert.Equal(Text("InvalidEmail"), Alerts[1].Message);
            Assert.Same(page, Root);

            var text = "Support " + Guid.NewGuid();
            page.FindByName<Entry>("EditMail").Text = "anna@example.org";
            page.FindByName<Editor>("EditText").Text = text;
            Tap(page, "SupportButtonText");
            RunUntil(() => Root is SupportSentPage, "the sent page");
            Assert.Equal(2, Alerts.Count);
            Assert.Contains(TestServer.Store.Find(TestServer.Participant).SupportRequests,
                r => r.Text == text && r.Mail == "anna@example.org" && r.Name == "Anna");
        }

        [Fact]
        public async Task MainPage_ShowsTheBoxesOfTheUsersStep()
        {
            var user = await ReadyUserAsync(ProjectStep.PeriodStarted);
            var cases = new (ProjectStep Step, bool Granted, string[] Boxes)[]
            {
                (ProjectStep.Login, true, new[] { "SurveyOpenBoxTitle" }),
                (ProjectStep.PeriodStarted, true, new[] { "SurveyOpenBoxTitle" }),
                (ProjectStep.SurveyClosed, true, new[] { "SurveyClosedBoxTitle" }),
                (ProjectStep.ReferenceDay, true, new[] { "ReferencDayBoxTitle" }),
                (ProjectStep.ReferenceDay, false, new[] { "PermissionBoxTitle", "ReferencDayBoxTitle" }),
                (ProjectStep.AfterReferenceDay, false, new[] { "ValidationBoxTitle" }),
                (ProjectStep.Finished, true, new[] { "EndBoxTitle" }),
            };
            var titles = new[] { "PermissionBoxTitle", "SurveyOpenBoxTitle", "SurveyClosedBoxTitle", "ReferencDayBoxTitle", "ValidationBoxTitle", "EndBoxTitle" };

            foreach (var c in cases)
            {
                Ready(user, c.Step);
                if (!c.Granted)
                    _permissions.Answers["IsLocationPermissionGrantedDetail"] = LocationStateAndroidDetail.NoLocationPermission;
                OnMain(() => Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new MainPage()));

                var shown = Root.Descendants().OfType<Label>()
                    .Where(l => !(l.BindingContext is TimelineItem) && titles.Any(t => Text(t) == l.Text) && Visible(l))
                    .Select(l => titles.First(t => Text(t) == l.Text));
                Assert.True(c.Boxes.SequenceEqual(shown), $"{c.Step}: {string.Join(", ", shown)}");
            }

            // The survey box's date: the day before the reference day.
            Ready(user, ProjectStep.PeriodStarted);
            OnMain(NavigationHelper.AppNavigation);
            var expected = string.Format(Text("SurveyOpenBoxText"), user.CurrentReferenceDay.Value.AddDays(-1).ToString("d"));
            Assert.Contains(Root.Descendants().OfType<Label>(), l => l.Text == expected && Visible(l));

            // The timeline marks the survey as the current step in blue.
            var survey = ((MainViewModel)Root.BindingContext).OpenSurveyTimeline;
            Assert.Contains(Root.Descendants().OfType<Label>(), l => l.BindingContext == survey && l.Text == survey.Title && l.TextColor == Color.FromHex("#6092BB"));
        }

        private static bool Visible(Element element) =>
            element == null || element is Page || (((VisualElement)element).IsVisible && Visible(element.Parent));

        [Fact]
        public async Task EveryPage_OpensWithItsXamlAndResources()
        {
            await ReadyUserAsync(ProjectStep.SurveyClosed);
            var arguments = new Dictionary<Type, object>
            {
                [typeof(bool)] = true,
                [typeof(string)] = TestServer.BaseUrl + "/pages/faq",
                [typeof(CallNewReferenceDay)] = CallNewReferenceDay.App,
            };
            var pages = typeof(App).Assembly.GetTypes().Where(t => typeof(Page).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            Assert.Contains(typeof(MainPage), pages);

            foreach (var type in pages)
            {
                var constructor = type.GetConstructors()
                    .Where(k => k.GetParameters().All(p => arguments.ContainsKey(p.ParameterType)))
                    .OrderBy(k => k.GetParameters().Length).First();
                Page page = null;
                OnMain(() =>
                {
                    page = (Page)constructor.Invoke(constructor.GetParameters().Select(p => arguments[p.ParameterType]).ToArray());
                    Xamarin.Forms.Application.Current.MainPage = new NavigationPage(page);
                });

                // The dividers take DividerColor from the app's resources.
                Assert.All(page.Descendants().OfType<BoxView>(), b => Assert.NotEqual(Color.Default, b.Color));
                Assert.All(page.Descendants().OfType<Button>(), b => Assert.False(string.IsNullOrEmpty(b.Text), type.Name));
            }
        }
    }
}
