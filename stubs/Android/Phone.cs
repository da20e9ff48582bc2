// Stand-in for the phone itself (part of the Mono.Android stand-in): the host's side of the
// quiet phone. It holds the system services, the app's running services and receivers, the
// permission table, and what the app shows (notifications, toasts, dialogs, opened
// screens); the host (stubs/Phone or a test) uses it to deliver what a real phone would:
// fixes, activity transitions, sensor samples, geofence crossings, beacons, broadcasts,
// scheduled jobs, alarms, push messages and the user's answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AltBeaconOrg.BoundBeacon;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Gms.Location;
using Android.Hardware;
using Android.Locations;

namespace Android
{
    public static class Phone
    {
        public const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

        public static string PackageName { get; set; } = "ch.torvonix.garsator";

        /// <summary>Each line the phone shows the user outside the app's pages.</summary>
        public static event Action<string> Output;
        internal static void Show(string line) => Output?.Invoke(line);

        // The system services (one each, phone-wide).
        public static NotificationManager NotificationManager { get; private set; }
        public static AlarmManager AlarmManager { get; private set; }
        public static JobScheduler JobScheduler { get; private set; }
        public static SensorManager SensorManager { get; private set; }
        public static LocationManager LocationManager { get; private set; }
        public static Android.OS.PowerManager PowerManager { get; private set; }
        public static FusedLocationProviderClient FusedLocation { get; private set; }
        public static GeofencingClient Geofencing { get; private set; }
        public static BeaconManager BeaconManager { get; private set; }
        /// <summary>Null on a phone without bluetooth.</summary>
        public static Android.Bluetooth.BluetoothAdapter Bluetooth { get; set; }
        public static Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();
        public static Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();

        internal static readonly List<PendingIntent> PendingIntents = new List<PendingIntent>();
        internal static Dictionary<PendingIntent, ActivityTransitionRequest> ActivityTransitionRequests { get; private set; }
        internal static Dictionary<PendingIntent, long> ActivityUpdateRequests { get; private set; }

        // What the app shows and asks.
        public static bool NotificationsEnabled { get; set; }
        public static List<string> Toasts { get; } = new List<string>();
        public static List<AlertDialog> Dialogs { get; } = new List<AlertDialog>();
        public static List<Intent> StartedActivities { get; } = new List<Intent>();
        /// <summary>The permission prompt on screen, if any.</summary>
        public static (Activity Activity, string[] Permissions, int RequestCode)? PermissionRequest { get; internal set; }
        /// <summary>Actions (and component class names) the phone has a screen for.</summary>
        public static HashSet<string> Activities { get; } = new HashSet<string>();

        // The app's parts.
        public static Dictionary<Type, Service> Services { get; } = new Dictionary<Type, Service>();
        public static List<(BroadcastReceiver Receiver, IntentFilter Filter)> Receivers { get; } = new List<(BroadcastReceiver, IntentFilter)>();
        /// <summary>Receivers and services the app's manifest declares, with their actions.</summary>
        public static List<(Type Type, string[] Actions)> Declared { get; } = new List<(Type, string[])>();

        static readonly Dictionary<string, bool> Granted = new Dictionary<string, bool>();
        static readonly Dictionary<string, int> Denied = new Dictionary<string, int>();
        static readonly List<Beacon> Beacons = new List<Beacon>();
        static int _startId;

        /// <summary>The phone's last known position (set by each fix the host sends).</summary>
        public static Location LastLocation { get; private set; }

        static Phone() => Reset();

        /// <summary>A fresh phone: no app parts, nothing granted, nothing shown, API 33.</summary>
        public static void Reset()
        {
            NotificationManager = new NotificationManager();
            AlarmManager = new AlarmManager();
            JobScheduler = new JobScheduler();
            SensorManager = new SensorManager();
            LocationManager = new LocationManager();
            PowerManager = new Android.OS.PowerManager();
            FusedLocation = new FusedLocationProviderClient();
            Geofencing = new GeofencingClient();
            BeaconManager = new BeaconManager();
            Bluetooth = new Android.Bluetooth.BluetoothAdapter();
            ActivityTransitionRequests = new Dictionary<PendingIntent, ActivityTransitionRequest>();
            ActivityUpdateRequests = new Dictionary<PendingIntent, long>();
            lock (PendingIntents) PendingIntents.Clear();
            NotificationsEnabled = true;
            Toasts.Clear(); Dialogs.Clear(); StartedActivities.Clear(); PermissionRequest = null;
            Activities.Clear();
            Activities.UnionWith(new[] { "android.intent.action.MAIN", Android.Provider.Settings.ActionApplicationDetailsSettings,
                Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings, "android.intent.action.AUTO_REVOKE_PERMISSIONS",
                Android.Bluetooth.BluetoothAdapter.ActionRequestEnable });
            lock (Services) Services.Clear();
            lock (Receivers) Receivers.Clear();
            Declared.Clear();
            lock (Granted) { Granted.Clear(); Denied.Clear(); }
            lock (Beacons) Beacons.Clear();
            LastLocation = null;
            Android.OS.Build.VERSION.SdkInt = (Android.OS.BuildVersionCodes)33;
            Application.Context = null;
        }

        internal static Java.Lang.Object GetSystemService(string name) => name switch
        {
            Context.LocationService => LocationManager,
            Context.SensorService => SensorManager,
            Context.JobSchedulerService => JobScheduler,
            Context.NotificationService => NotificationManager,
            Context.AlarmService => AlarmManager,
            Context.PowerService => PowerManager,
            _ => null
        };

        // ---- permissions ----

        public static void SetPermission(string permission, bool granted) { lock (Granted) Granted[permission] = granted; }
        public static bool IsGranted(string permission) { lock (Granted) return Granted.TryGetValue(permission, out var g) && g; }
        public static int Denials(string permission) { lock (Granted) return Denied.TryGetValue(permission, out var n) ? n : 0; }

        /// <summary>The user answers the permission prompt; the activity gets OnRequestPermissionsResult.</summary>
        public static bool AnswerPermissions(bool grant)
        {
            if (PermissionRequest is not { } r) return false;
            PermissionRequest = null;
            foreach (var p in r.Permissions)
            {
                SetPermission(p, grant);
                if (!grant) lock (Granted) Denied[p] = Denials(p) + 1;
            }
            Show($"permissions {(grant ? "granted" : "denied")}");
            var result = r.Permissions.Select(_ => grant ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied).ToArray();
            r.Activity?.OnRequestPermissionsResult(r.RequestCode, r.Permissions, result);
            return true;
        }

        /// <summary>The user taps a button of the newest dialog.</summary>
        public static bool AnswerDialog(bool positive)
        {
            AlertDialog d;
            lock (Dialogs) d = Dialogs.LastOrDefault();
            d?.Answer(positive);
            return d != null;
        }

        // ---- activities ----

        /// <summary>Android creates the activity: OnCreate, then OnResume.</summary>
        public static void Launch(Activity activity, Android.OS.Bundle savedInstanceState = null)
        {
            activity.BaseContext = Application.Context;
            activity.PerformCreate(savedInstanceState);
            activity.PerformResume();
        }

        public static void Pause(Activity activity) => activity.PerformPause();
        public static void Resume(Activity activity) => activity.PerformResume();

        internal static bool CanResolve(Intent intent)
            => intent != null && (Activities.Contains(intent.Action ?? "") || Activities.Contains(intent.Component?.ClassName ?? "")
               || typeof(Activity).IsAssignableFrom(intent.Component?.Type ?? typeof(object)));

        internal static void StartActivity(Intent intent)
        {
            if (!CanResolve(intent))
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            lock (StartedActivities) StartedActivities.Add(intent);
            Show($"screen opened: {intent}{(intent.Data == null ? "" : " " + intent.Data)}");
        }

        // ---- services ----

        /// <summary>Creates the service once (OnCreate) and passes each start to OnStartCommand.</summary>
        internal static ComponentName StartService(Intent intent, bool foreground)
        {
            var type = intent?.Component?.Type;
            if (type == null || !typeof(Service).IsAssignableFrom(type)) return null;
            var svc = Ensure(type);
            svc.OnStartCommand(intent, StartCommandFlags.None, System.Threading.Interlocked.Increment(ref _startId));
            return intent.Component;
        }

        static Service Ensure(Type type)
        {
            Service svc;
            lock (Services)
            {
                if (Services.TryGetValue(type, out svc)) return svc;
                svc = (Service)Activator.CreateInstance(type, true);
                svc.BaseContext = Application.Context;
                Services[type] = svc;
            }
            svc.OnCreate();
            return svc;
        }

        /// <summary>Stops a running service (OnDestroy); false when it was not running.</summary>
        internal static bool StopService(Intent intent)
        {
            var type = intent?.Component?.Type;
            Service svc;
            lock (Services)
                if (type == null || !Services.Remove(type, out svc)) return false;
            svc.OnDestroy();
            return true;
        }

        // ---- broadcasts ----

        internal static void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { lock (Receivers) Receivers.Add((receiver, filter)); }

        /// <summary>Reads the receivers and services an app assembly declares ([BroadcastReceiver]/[Service] with [IntentFilter]).</summary>
        public static void AddManifest(Assembly app)
        {
            foreach (var t in app.GetTypes())
            {
                var actions = t.GetCustomAttributes<IntentFilterAttribute>().SelectMany(f => f.Actions).ToArray();
                if (actions.Length > 0 && (typeof(BroadcastReceiver).IsAssignableFrom(t) || typeof(Service).IsAssignableFrom(t)))
                    Declared.Add((t, actions));
            }
        }

        /// <summary>
        /// Sends a broadcast: an explicit intent to its receiver class, otherwise to every registered
        /// receiver whose filter matches and every manifest receiver of the action. Returns how many got it.
        /// </summary>
        public static int SendBroadcast(Intent intent)
        {
            var context = Application.Context;
            var type = intent.Component?.Type;
            if (type != null)
            {
                if (!typeof(BroadcastReceiver).IsAssignableFrom(type)) return 0;
                ((BroadcastReceiver)Activator.CreateInstance(type, true)).OnReceive(context, intent);
                return 1;
            }
            List<BroadcastReceiver> targets;
            lock (Receivers) targets = Receivers.Where(r => r.Filter.Match(intent)).Select(r => r.Receiver).ToList();
            targets.AddRange(Declared.Where(m => typeof(BroadcastReceiver).IsAssignableFrom(m.Type) && m.Actions.Contains(intent.Action))
                .Select(m => (BroadcastReceiver)Activator.CreateInstance(m.Type, true)));
            foreach (var r in targets) r.OnReceive(context, new Intent(intent));
            return targets.Count;
        }

        // ---- location and geofences ----

        static Location Copy(Location l, long? time = null)
        {
            var c = new Location { Latitude = l.Latitude, Longitude = l.Longitude, Altitude = l.Altitude, Time = time ?? l.Time, Bearing = l.Bearing };
            if (l.HasAccuracy) c.Accuracy = l.Accuracy;
            if (l.HasSpeed) c.Speed = l.Speed;
            return c;
        }

        internal static Location Fresh(Location l) => Copy(l, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

        /// <summary>
        /// New fixes: they answer waiting one-off requests, go as one LocationResult to every
        /// update request, and the newest is checked against the geofences. Returns the update requests served.
        /// </summary>
        public static int SendLocation(params Location[] fixes)
        {
            if (fixes.Length == 0) return 0;
            var newest = fixes.OrderBy(f => f.Time).Last();
            LastLocation = Copy(newest);
            List<(int, Android.Gms.Tasks.PlayTask Task)> waiting;
            lock (FusedLocation.Waiting) { waiting = FusedLocation.Waiting.ToList(); FusedLocation.Waiting.Clear(); }
            foreach (var w in waiting) w.Task.SetResult(Copy(newest));
            List<PendingIntent> targets;
            lock (FusedLocation.Requests) targets = FusedLocation.Requests.Keys.ToList();
            foreach (var pi in targets)
            {
                var fill = new Intent();
                fill.Extras.Put(LocationResult.Extra, new LocationResult(fixes.Select(f => Copy(f)).ToList()));
                pi.Send(fill);
            }
            CheckGeofences(newest);
            return targets.Count;
        }

        /// <summary>Metres between two points on the earth.</summary>
        public static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double r(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(r(lat2 - lat1) / 2), 2) + Math.Cos(r(lat1)) * Math.Cos(r(lat2)) * Math.Pow(Math.Sin(r(lon2 - lon1) / 2), 2);
            return 6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>Sends enter/exit for every fence whose inside/outside state this position changes.</summary>
        internal static void CheckGeofences(Location at, IList<string> only = null)
        {
            var events = new List<(PendingIntent Intent, int Transition, Geofence Fence)>();
            lock (Geofencing.Fences)
                foreach (var (fence, intent) in Geofencing.Fences.Where(f => only == null || only.Contains(f.Fence.RequestId)))
                {
                    bool inside = Distance(at.Latitude, at.Longitude, fence.Latitude, fence.Longitude) <= fence.Radius;
                    if (inside == Geofencing.Inside.Contains(fence.RequestId)) continue;
                    if (inside) Geofencing.Inside.Add(fence.RequestId); else Geofencing.Inside.Remove(fence.RequestId);
                    int transition = inside ? Geofence.GeofenceTransitionEnter : Geofence.GeofenceTransitionExit;
                    if ((fence.TransitionTypes & transition) != 0) events.Add((intent, transition, fence));
                }
            foreach (var g in events.GroupBy(e => (e.Intent, e.Transition)))
            {
                var fill = new Intent();
                fill.Extras.Put(GeofencingEvent.Extra, new GeofencingEvent
                {
                    GeofenceTransition = g.Key.Transition,
                    TriggeringGeofences = g.Select(e => (IGeofence)e.Fence).ToList(),
                    TriggeringLocation = Copy(at)
                });
                g.Key.Intent.Send(fill);
            }
        }

        // ---- activity recognition and sensors ----

        /// <summary>An activity transition (DetectedActivity type, ActivityTransition enter/exit) to every request that asked for it.</summary>
        public static int SendActivityTransition(int activityType, int transitionType)
        {
            List<PendingIntent> targets;
            lock (ActivityTransitionRequests)
                targets = ActivityTransitionRequests.Where(r => r.Value.Transitions.Any(t => t.ActivityType == activityType && t.TransitionType == transitionType))
                    .Select(r => r.Key).ToList();
            foreach (var pi in targets)
            {
                var fill = new Intent();
                fill.Extras.Put(ActivityTransitionResult.Extra, new ActivityTransitionResult(new List<ActivityTransitionEvent>
                    { new ActivityTransitionEvent(activityType, transitionType, Android.OS.SystemClock.ElapsedRealtime() * 1000000) }));
                pi.Send(fill);
            }
            return targets.Count;
        }

        /// <summary>A sensor sample to every listener of that sensor.</summary>
        public static int SendSensor(SensorType type, params float[] values)
        {
            List<(ISensorEventListener Listener, Sensor Sensor)> targets;
            lock (SensorManager.Listeners) targets = SensorManager.Listeners.Where(l => l.Sensor.Type == type).ToList();
            foreach (var (listener, sensor) in targets)
                listener.OnSensorChanged(new SensorEvent { Sensor = sensor, Values = values.ToList() });
            return targets.Count;
        }

        /// <summary>Significant motion: each armed trigger fires once and is disarmed.</summary>
        public static int TriggerSignificantMotion()
        {
            List<(TriggerEventListener Listener, Sensor Sensor)> targets;
            lock (SensorManager.TriggerListeners)
            {
                targets = SensorManager.TriggerListeners.Where(l => l.Sensor.Type == SensorType.SignificantMotion).ToList();
                SensorManager.TriggerListeners.RemoveAll(targets.Contains);
            }
            foreach (var (listener, sensor) in targets)
                listener.OnTrigger(new TriggerEvent { Sensor = sensor, Values = new List<float> { 1 } });
            return targets.Count;
        }

        // ---- jobs, alarms, beacons, push ----

        /// <summary>Runs every scheduled job now: its JobService is created (OnCreate) and OnStartJob called.</summary>
        public static List<JobService> RunJobs()
        {
            var run = new List<JobService>();
            foreach (var job in JobScheduler.AllPendingJobs)
            {
                var type = job.Service?.Type;
                if (type == null || !typeof(JobService).IsAssignableFrom(type)) continue;
                var svc = (JobService)Activator.CreateInstance(type, true);
                svc.BaseContext = Application.Context;
                svc.OnCreate();
                svc.OnStartJob(new JobParameters(job.Id));
                run.Add(svc);
            }
            return run;
        }

        public static List<Beacon> VisibleBeacons { get { lock (Beacons) return Beacons.ToList(); } }

        /// <summary>A beacon comes into sight: monitored regions it belongs to are entered, ranging reports it.</summary>
        public static void BeaconAppears(Beacon beacon)
        {
            lock (Beacons) Beacons.Add(beacon);
            BeaconManager.Seen();
        }

        /// <summary>A beacon goes out of sight: a region with no beacon left in sight is exited.</summary>
        public static void BeaconDisappears(Beacon beacon)
        {
            lock (Beacons) Beacons.RemoveAll(b => b.Id1.Equals(beacon.Id1) && Equals(b.Id2, beacon.Id2) && Equals(b.Id3, beacon.Id3));
            BeaconManager.Seen();
        }

        static Firebase.Messaging.FirebaseMessagingService Messaging()
        {
            var type = Declared.FirstOrDefault(m => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(m.Type) && m.Actions.Contains(MessagingEvent)).Type;
            return type == null ? null : (Firebase.Messaging.FirebaseMessagingService)Ensure(type);
        }

        /// <summary>A push message to the app's messaging service (declared in its manifest); false if it has none.</summary>
        public static bool Push(Firebase.Messaging.RemoteMessage message)
        {
            var svc = Messaging();
            svc?.OnMessageReceived(message);
            return svc != null;
        }

        /// <summary>A new push token to the app's messaging service.</summary>
        public static bool NewToken(string token)
        {
            var svc = Messaging();
            svc?.OnNewToken(token);
            return svc != null;
        }
    }
}
