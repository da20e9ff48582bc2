// The stand-in phone: a console program that plays Android's part for the app and nothing
// more. It sets up the app's context and data folder, creates the app's MainApp and
// MainActivity as Android would, runs the main thread, and turns the lines a person types
// (or a piped file) into what a phone delivers: taps, typing, permission answers, fixes,
// activity transitions, sensor samples, push messages, scheduled jobs and broadcasts.
// It prints the page on top when asked, and what the app shows outside its pages
// (notifications, toasts, dialogs, alerts, opened addresses). Every decision stays in the app.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Gms.Location;
using Android.Hardware;
using Android.Locations;
using DormeLia.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AndroidPhone = Android.Phone;
using Application = Xamarin.Forms.Application;

namespace StandInPhone
{
    public static class Program
    {
        static readonly object ConsoleLock = new object();
        static readonly ConcurrentQueue<AlertArguments> Alerts = new ConcurrentQueue<AlertArguments>();
        static readonly CancellationTokenSource Quit = new CancellationTokenSource();
        static Activity _activity;

        /// <summary>
        /// Usage: Phone [DATA-FOLDER]. Without a folder, the app is installed new in a temporary one.
        /// </summary>
        public static int Main(string[] args)
        {
            var data = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(Path.GetTempPath(), "dormelia-phone-" + Guid.NewGuid().ToString("N"));
            // The app keeps its database in MyDocuments, which is $HOME/Documents here.
            Environment.SetEnvironmentVariable("HOME", data);
            Directory.CreateDirectory(Path.Combine(data, "Documents"));
            Print($"phone: app data in {data}");

            AndroidPhone.Output += line => Print("  * " + line);
            Browser.Opened += uri => Print("  * browser opened " + uri);
            Clipboard.TextSet += text => Print("  * clipboard: " + text);
            HeadlessPlatformServices.UriOpened += uri => Print("  * opened " + uri);
            MessagingCenter.Subscribe<Page, AlertArguments>(Alerts, Page.AlertSignalName, (page, alert) =>
            {
                Alerts.Enqueue(alert);
                Print($"  * alert: {alert.Title} - {alert.Message} [{alert.Accept}{(alert.Accept == null ? "" : "/")}{alert.Cancel}]");
            });

            // What the person set on the phone itself stays with the app's data between runs.
            var settings = Path.Combine(data, "phone-settings.txt");
            if (File.Exists(settings))
                foreach (var setting in File.ReadAllLines(settings))
                {
                    if (setting == "battery-optimisation-off")
                        AndroidPhone.PowerManager.Exempted.Add(AndroidPhone.PackageName);
                    else if (setting == "bluetooth-on")
                        AndroidPhone.Bluetooth.IsEnabled = true;
                    else
                        AndroidPhone.SetPermission(setting, true);
                }

            // Android reads the manifest, creates the application, then the launcher activity.
            var droid = Assembly.Load("DormeLia.Droid");
            AndroidPhone.AddManifest(droid);
            AndroidPhone.AddManifest(Assembly.Load("DormeLia.BLL_Android"));
            var app = (Android.App.Application)Activator.CreateInstance(droid.GetType("DormeLia.Droid.MainApp"),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }, null);
            Android.App.Application.Context = app;
            app.OnCreate();
            _activity = (Activity)Activator.CreateInstance(droid.GetType("DormeLia.Droid.MainActivity"));

            var reader = new Thread(ReadCommands) { IsBackground = true };
            var installed = File.Exists(settings);
            MainLooper.Post(() =>
            {
                // A phone that ran the app before is switched on again: Android announces the boot.
                if (installed)
                    AndroidPhone.SendBroadcast(new Android.Content.Intent("android.intent.action.BOOT_COMPLETED"));
                AndroidPhone.Launch(_activity);
                Print("phone: app started");
                reader.Start();
            });
            try
            {
                MainLooper.Loop(Quit.Token);
            }
            catch (Exception e)
            {
                Print("phone: the app crashed: " + e);
                return 1;
            }
            File.WriteAllLines(settings, RuntimePermissions.Concat(BluetoothPermissions).Where(AndroidPhone.IsGranted)
                .Concat(AndroidPhone.PowerManager.IsIgnoringBatteryOptimizations(AndroidPhone.PackageName) ? new[] { "battery-optimisation-off" } : new string[0])
                .Concat(AndroidPhone.Bluetooth?.IsEnabled == true ? new[] { "bluetooth-on" } : new string[0]));
            return 0;
        }

        static void Print(string line)
        {
            lock (ConsoleLock)
                Console.WriteLine(line);
        }

        /// <summary>
        /// Each line runs on the main thread; the next is read once the app has settled (its queue
        /// is quiet and no popup such as the loading spinner is open).
        /// </summary>
        static void ReadCommands()
        {
            // A person waits a moment for the app to come up before the first command.
            Thread.Sleep(1000);
            Settle();
            string line;
            while (!Quit.IsCancellationRequested && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (Console.IsInputRedirected)
                    Print("> " + line);
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words[0] == "quit")
                    break;
                if (words[0] == "wait")
                {
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
                    continue;
                }
                OnMain(() =>
                {
                    try
                    {
                        Run(words, line);
                    }
                    catch (PhoneException e)
                    {
                        Print("phone: " + e.Message);
                    }
                });
                Settle();
            }
            Quit.Cancel();
            MainLooper.Post(() => { });
        }

        static void OnMain(Action action)
        {
            using (var done = new ManualResetEventSlim())
            {
                MainLooper.Post(() => { try { action(); } finally { done.Set(); } });
                done.Wait(Quit.Token);
            }
        }

        static void Settle()
        {
            var quiet = 0;
            var until = DateTime.UtcNow.AddSeconds(30);
            while (quiet < 3 && DateTime.UtcNow < until && !Quit.IsCancellationRequested)
            {
                Thread.Sleep(100);
                var busy = true;
                OnMain(() => busy = Application.Current?.MainPage?.Navigation.ModalStack.LastOrDefault() is Rg.Plugins.Popup.Pages.PopupPage);
                quiet = busy ? 0 : quiet + 1;
            }
        }

        class PhoneException : Exception
        {
            public PhoneException(string message) : base(message) { }
        }

        static void Run(string[] w, string line)
        {
            string Rest(int from) => string.Join(' ', w.Skip(from));
            double Number(int i) => double.Parse(w[i], CultureInfo.InvariantCulture);
            switch (w[0])
            {
                case "screen":
                    PrintScreen();
                    break;
                case "tap":
                    Tap(Rest(1));
                    break;
                case "type":
                    Type(w[1], line.Substring(line.IndexOf(w[1], 4, StringComparison.Ordinal) + w[1].Length).Trim());
                    break;
                case "pick":
                    // The index is set directly and no selection dialog is shown. On a device, the
                    // picker opens a list, and the index changes only when the person chooses an
                    // item.
                    Numbered<Picker>(w[1], p => p.Title, "picker").SelectedIndex = int.Parse(w[2]);
                    break;
                case "date":
                    // The date is set directly and no calendar dialog opens, unlike a device,
                    // where the date changes only after the person confirms the dialog.
                    Numbered<DatePicker>(w[1], d => null, "date picker").Date = DateTime.ParseExact(w[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case "back":
                    if (!(TopLevel()?.SendBackButtonPressed() ?? false))
                        AndroidPhone.Pause(_activity);
                    break;
                case "web":
                    var web = Find<HybridWebView>(v => true) ?? throw new PhoneException("no web page on screen");
                    web.InvokeAction(Rest(1));
                    break;
                case "allow":
                case "deny":
                    if (!AndroidPhone.AnswerPermissions(w[0] == "allow") && !AnswerSettings(w[0] == "allow"))
                        throw new PhoneException("no permission request or settings screen open");
                    break;
                case "dialog":
                    var yes = w.Length > 1 && (w[1] == "yes" || w[1] == "ok");
                    if (Alerts.TryDequeue(out var alert))
                        alert.SetResult(yes && alert.Accept != null);
                    else if (!AndroidPhone.AnswerDialog(yes))
                        throw new PhoneException("no dialog open");
                    break;
                case "location":
                    var fix = new Location(Number(1), Number(2));
                    if (w.Length > 3)
                        fix.Accuracy = (float)Number(3);
                    if (w.Length > 4)
                        fix.Speed = (float)Number(4);
                    Print($"phone: fix delivered to {AndroidPhone.SendLocation(fix)} request(s)");
                    break;
                case "activity":
                    var type = typeof(DetectedActivity).GetField(w[1].Replace("_", ""), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)
                        ?? throw new PhoneException("activities: still, walking, running, on_foot, on_bicycle, in_vehicle");
                    var transition = w.Length > 2 && w[2] == "exit" ? ActivityTransition.ActivityTransitionExit : ActivityTransition.ActivityTransitionEnter;
                    Print($"phone: transition delivered to {AndroidPhone.SendActivityTransition((int)type.GetValue(null), transition)} request(s)");
                    break;
                case "accel":
                    Print($"phone: sample delivered to {AndroidPhone.SendSensor(SensorType.LinearAcceleration, (float)Number(1), (float)Number(2), (float)Number(3))} listener(s)");
                    break;
                case "motion":
                    Print($"phone: significant motion delivered to {AndroidPhone.TriggerSignificantMotion()} listener(s)");
                    break;
                case "push":
                    var data = w.Skip(1).Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1].Replace('_', ' ') : "");
                    if (!AndroidPhone.Push(new Firebase.Messaging.RemoteMessage(data, null)))
                        throw new PhoneException("the app has no messaging service");
                    break;
                case "token":
                    AndroidPhone.NewToken(Rest(1));
                    break;
                case "beacon":
                    var off = w[1] == "off";
                    var ids = w.Skip(off ? 2 : 1).Select(AltBeaconOrg.BoundBeacon.Identifier.Parse).ToArray();
                    if (ids.Length != 3)
                        throw new PhoneException("beacon [off] UUID MAJOR MINOR");
                    var beacon = new AltBeaconOrg.BoundBeacon.Beacon(ids[0], ids[1], ids[2]);
                    if (off)
                        AndroidPhone.BeaconDisappears(beacon);
                    else
                        AndroidPhone.BeaconAppears(beacon);
                    break;
                case "job":
                    Print($"phone: {AndroidPhone.RunJobs().Count} job(s) run");
                    break;
                case "broadcast":
                    var action = w[1].Contains('.') ? w[1] : "android.intent.action." + w[1];
                    Print($"phone: {action} delivered to {AndroidPhone.SendBroadcast(new Android.Content.Intent(action))} receiver(s)");
                    break;
                case "sleep":
                    AndroidPhone.Pause(_activity);
                    break;
                case "resume":
                    AndroidPhone.Resume(_activity);
                    break;
                case "network":
                    Connectivity.NetworkAccess = w.Length > 1 && w[1] == "off" ? NetworkAccess.None : NetworkAccess.Internet;
                    break;
                default:
                    throw new PhoneException("commands: screen, tap TEXT, type FIELD TEXT, pick FIELD N, date FIELD YYYY-MM-DD, back, web MESSAGE, allow, deny, "
                        + "dialog yes|no, location LAT LON [ACCURACY SPEED], activity TYPE enter|exit, accel X Y Z, motion, beacon [off] UUID MAJOR MINOR, "
                        + "push KEY=VALUE..., token TEXT, job, broadcast ACTION, sleep, resume, network on|off, wait SECONDS, quit");
            }
        }

        /// <summary>
        /// The person changes the setting on the system screen the app opened last: battery
        /// optimisation off, bluetooth on, or the app's denied permissions granted.
        /// </summary>
        static bool AnswerSettings(bool allow)
        {
            Android.Content.Intent screen;
            lock (AndroidPhone.StartedActivities)
                screen = AndroidPhone.StartedActivities.LastOrDefault();
            if (!allow || screen == null)
                return false;
            AndroidPhone.StartedActivities.Clear();
            if (screen.Action == Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings)
            {
                AndroidPhone.PowerManager.Exempted.Add(AndroidPhone.PackageName);
                Print("  * battery optimisation off for the app");
                return true;
            }
            if (screen.Action == Android.Bluetooth.BluetoothAdapter.ActionRequestEnable && AndroidPhone.Bluetooth != null)
            {
                AndroidPhone.Bluetooth.IsEnabled = true;
                Print("  * bluetooth on");
                return true;
            }
            if (screen.Action == Android.Provider.Settings.ActionApplicationDetailsSettings)
            {
                foreach (var permission in RuntimePermissions.Concat(BluetoothPermissions).Where(p => AndroidPhone.Denials(p) > 0))
                    AndroidPhone.SetPermission(permission, true);
                Print("  * permissions granted in the settings");
                return true;
            }
            return false;
        }

        static readonly string[] RuntimePermissions = { Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessBackgroundLocation, Android.Manifest.Permission.ActivityRecognition };
        static readonly string[] BluetoothPermissions = { Android.Manifest.Permission.BluetoothScan, Android.Manifest.Permission.BluetoothConnect };

        // ---- the screen ----

        /// <summary>The page a person sees: the top modal or popup, else the main page, down to its current child.</summary>
        static Page TopLevel()
        {
            var main = Application.Current?.MainPage;
            return main?.Navigation.ModalStack.LastOrDefault() ?? main;
        }

        static Page Top()
        {
            var page = TopLevel();
            while (true)
            {
                if (page is NavigationPage navigation)
                    page = navigation.CurrentPage;
                else if (page is FlyoutPage flyout)
                    page = flyout.Detail;
                else if (page is CarouselPage carousel)
                    page = carousel.CurrentPage;
                else if (page is TabbedPage tabbed)
                    page = tabbed.CurrentPage;
                else
                    return page;
            }
        }

        static IEnumerable<Element> Visible(Element element)
        {
            // A hidden progress bar is still listed, marked hidden: the questionnaire sets its bar
            // without showing it.
            if (element is VisualElement visual && !visual.IsVisible && !(element is ProgressBar))
                yield break;
            yield return element;
            // The title bar is above the page's content.
            if (element is Page page && NavigationPage.GetTitleView(page) is View title)
                foreach (var e in Visible(title))
                    yield return e;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var e in Visible(child))
                    yield return e;
        }

        static T Find<T>(Func<T, bool> match) where T : Element
            => Visible(Top() ?? throw new PhoneException("no page shown")).OfType<T>().FirstOrDefault(match);

        /// <summary>A view of its kind on screen by its title, name or number on screen.</summary>
        static T Numbered<T>(string field, Func<T, string> title, string kind) where T : View
        {
            var all = Visible(Top() ?? throw new PhoneException("no page shown")).OfType<T>().ToList();
            return all.FirstOrDefault(v => Same(title(v), field) || Same(v.StyleId, field) || Same((all.IndexOf(v) + 1).ToString(), field))
                ?? throw new PhoneException($"no {kind} {field}");
        }

        static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        static string Text(Label label)
        {
            var text = label.FormattedText?.ToString() ?? label.Text;
            return text == null ? null : System.Text.RegularExpressions.Regex.Replace(text, "<[^>]+>", "").Trim();
        }

        static string ImageName(ImageButton image) => (image.Source as FileImageSource)?.File;

        static bool Tappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
            || e is Label l && l.FormattedText?.Spans.Any(s => s.GestureRecognizers.Any()) == true;

        static void PrintScreen()
        {
            var page = Top() ?? throw new PhoneException("no page shown");
            var lines = new List<string> { $"[{page.GetType().Name}]{(string.IsNullOrEmpty(page.Title) ? "" : " " + page.Title)}" };
            var pickers = 0;
            var dates = 0;
            foreach (var e in Visible(page))
            {
                var mark = Tappable(e) ? "(tap) " : "";
                switch (e)
                {
                    case Label label when !string.IsNullOrWhiteSpace(Text(label)):
                        lines.Add($"  {mark}label: {Text(label)}");
                        break;
                    case Entry entry:
                        lines.Add($"  entry \"{entry.Placeholder}\" ({entry.StyleId}): {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}");
                        break;
                    case Editor editor:
                        lines.Add($"  editor \"{editor.Placeholder}\" ({editor.StyleId}): {editor.Text}");
                        break;
                    case Button button:
                        lines.Add($"  button: {button.Text}");
                        break;
                    case RadioButton radio:
                        lines.Add($"  radio {(radio.IsChecked ? "(x)" : "( )")} {radio.Content}");
                        break;
                    case Switch toggle:
                        lines.Add($"  switch ({toggle.StyleId}): {(toggle.IsToggled ? "on" : "off")}");
                        break;
                    case CheckBox box:
                        lines.Add($"  checkbox ({box.StyleId}): {(box.IsChecked ? "on" : "off")}");
                        break;
                    case Picker picker:
                        lines.Add($"  picker {++pickers} \"{picker.Title}\" ({picker.StyleId}): {picker.SelectedItem} of {picker.Items.Count}");
                        break;
                    case DatePicker date:
                        lines.Add($"  date {++dates} ({date.StyleId}): {date.Date:yyyy-MM-dd}");
                        break;
                    case ImageButton image:
                        lines.Add($"  image button: {ImageName(image)}");
                        break;
                    case ProgressBar progress:
                        lines.Add($"  progress{(progress.IsVisible ? "" : " (hidden)")}: {progress.Progress.ToString(CultureInfo.InvariantCulture)}");
                        break;
                    case WebView web:
                        lines.Add($"  web: {(web as HybridWebView)?.Uri ?? (web.Source as UrlWebViewSource)?.Url}");
                        break;
                    case View view when mark.Length > 0 && !(view is Label):
                        lines.Add($"  (tap) {view.GestureRecognizers.OfType<TapGestureRecognizer>().First().CommandParameter ?? view.GetType().Name}:");
                        break;
                }
            }
            Print(string.Join(Environment.NewLine, lines));
        }

        /// <summary>
        /// A button by its text, a radio button by its content, an image button by its image name,
        /// else a tappable element by its parameter or a text inside it; the whole text first,
        /// then the start of one.
        /// </summary>
        static void Tap(string text)
        {
            var page = Top() ?? throw new PhoneException("no page shown");
            var all = Visible(page).ToList();
            foreach (var same in new Func<string, string, bool>[] { Same, (a, b) => a != null && a.Trim().StartsWith(b.Trim(), StringComparison.OrdinalIgnoreCase) })
            {
                if (all.OfType<Button>().FirstOrDefault(b => same(b.Text, text)) is Button button)
                {
                    // Only the click path is raised here. A touch on a real device also raises the
                    // button's Pressed and Released events.
                    button.SendClicked();
                    return;
                }
                if (all.OfType<RadioButton>().FirstOrDefault(r => same(r.Content?.ToString(), text)) is RadioButton radio)
                {
                    radio.IsChecked = true;
                    return;
                }
                if (all.OfType<ImageButton>().FirstOrDefault(i => same(ImageName(i), text)) is ImageButton image)
                {
                    ((IButtonController)image).SendClicked();
                    return;
                }
                foreach (var view in all.OfType<View>().Where(Tappable))
                {
                    if (view is Label label && label.FormattedText != null
                        && label.FormattedText.Spans.FirstOrDefault(s => s.GestureRecognizers.Any() && (same(s.Text, text) || same(Text(label), text))) is Span span)
                    {
                        foreach (var tap in span.GestureRecognizers.OfType<TapGestureRecognizer>())
                            tap.SendTapped(label);
                        return;
                    }
                    var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (taps.Count > 0 && (taps.Any(t => Same(t.CommandParameter?.ToString(), text))
                        || Visible(view).OfType<Label>().Any(l => same(Text(l), text))))
                    {
                        foreach (var tap in taps)
                            tap.SendTapped(view);
                        return;
                    }
                }
            }
            throw new PhoneException("nothing to tap: " + text);
        }

        /// <summary>Types into an entry or editor found by placeholder or name; leaving it ends the edit, as on a phone.</summary>
        static void Type(string field, string text)
        {
            var input = Find<InputView>(v => Same(v.StyleId, field) || v is Entry e && Same(e.Placeholder, field) || v is Editor d && Same(d.Placeholder, field))
                ?? throw new PhoneException("no field " + field);
            input.Text = text;
            ((IElementController)input).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }
    }
}
