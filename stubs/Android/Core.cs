// Stand-in for the Android OS as the app calls it (Mono.Android): a quiet phone
// that the host (stubs/Phone or a test) drives through Android.Phone. Only the
// members the app uses. This file: Java.Lang/Util, Android.OS, Android.Runtime,
// Android.Content (contexts, intents, receivers) and the app components of Android.App.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        /// <summary>
        /// Releases nothing; in Xamarin.Android, Dispose frees the object's handle to its Java
        /// peer.
        /// </summary>
        public void Dispose() { }
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class SecurityException : Exception
    {
        public SecurityException(string message) : base(message) { }
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public interface ICharSequence { }

    /// <summary>A Java class handle: here just the .NET type it names.</summary>
    public class Class : Object
    {
        public Type Type { get; private set; }
        public string Name => Type.FullName;
        public static Class FromType(Type type) => new Class { Type = type };
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        readonly string _name;
        Locale(string name) { _name = name; }
        /// <summary>The phone's locale, from the process culture (e.g. "en_US").</summary>
        public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentCulture.Name is { Length: > 0 } n ? n.Replace('-', '_') : "en_US");
        public override string ToString() => _name;
    }
}

namespace Java.Util.Concurrent
{
    public sealed class TimeUnit
    {
        readonly long _ms;
        TimeUnit(long ms) { _ms = ms; }
        public static TimeUnit Minutes { get; } = new TimeUnit(60000);
        /// <summary>
        /// The multiplication is plain long arithmetic and wraps on overflow, whereas Java's
        /// toMillis saturates at Long.MAX_VALUE; for example, Minutes.ToMillis(3) gives 180000.
        /// </summary>
        public long ToMillis(long duration) => duration * _ms;
    }
}

namespace Java.Interop
{
    /// <summary>Placeholder: the namespace is only imported.</summary>
    public static class JavaInteropPlaceholder { }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        public void Put(string key, object value) { lock (_values) _values[key] = value; }
        public object Get(string key) { lock (_values) return _values.TryGetValue(key, out var v) ? v : null; }
        public string GetString(string key) => Get(key) as string;
        internal void PutAll(Bundle other) { if (other != null) lock (other._values) foreach (var kv in other._values) Put(kv.Key, kv.Value); }
    }

    public enum BuildVersionCodes { M = 23, O = 26, OMr1 = 27, P = 28, Q = 29, R = 30, S = 31, SV2 = 32 }

    public static class Build
    {
        public static string Manufacturer { get; set; } = "Google";
        public static string Model { get; set; } = "Pixel 7";
        public static class VERSION
        {
            /// <summary>Settable by the host; default Android 13 (API 33).</summary>
            public static BuildVersionCodes SdkInt { get; set; } = (BuildVersionCodes)33;
        }
    }

    public interface IBinder { }

    public class PowerManager : Java.Lang.Object
    {
        /// <summary>Packages the user exempted from battery optimisation (settable by the host).</summary>
        public HashSet<string> Exempted { get; } = new HashSet<string>();
        public bool IsIgnoringBatteryOptimizations(string packageName) => Exempted.Contains(packageName);
    }

    public static class SystemClock
    {
        static readonly System.Diagnostics.Stopwatch Boot = System.Diagnostics.Stopwatch.StartNew();
        /// <summary>Milliseconds since the phone booted (the process started).</summary>
        public static long ElapsedRealtime() => Boot.ElapsedMilliseconds;
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute { public bool AllMembers; }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(System.Exception e) { Exception = e; }
        public System.Exception Exception { get; }
    }

    public static class AndroidEnvironment
    {
        /// <summary>
        /// Nothing here raises the event, so handlers the app adds never run; Xamarin.Android
        /// raises it for exceptions left unhandled on the Java side.
        /// </summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
    }

    public static class ResourceIdManager
    {
        /// <summary>The resource ids are fixed here; nothing to update.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        /// <summary>The app's assets: the Assets folder beside the program.</summary>
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }
}

namespace Android.Content
{
    /// <summary>Every context talks to the same phone: services, receivers, activities, system services.</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public const string SensorService = "sensor";
        public const string JobSchedulerService = "jobscheduler";
        public const string NotificationService = "notification";
        public const string AlarmService = "alarm";
        public const string PowerService = "power";

        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => Android.Phone.PackageName;
        public virtual PM.PackageManager PackageManager => Android.Phone.PackageManager;
        public virtual Res.AssetManager Assets => Android.Phone.Assets;
        public virtual Java.Lang.Object GetSystemService(string name) => Android.Phone.GetSystemService(name);
        public virtual ComponentName StartService(Intent service) => Android.Phone.StartService(service, false);
        public virtual ComponentName StartForegroundService(Intent service) => Android.Phone.StartService(service, true);
        public virtual bool StopService(Intent service) => Android.Phone.StopService(service);
        public virtual void StartActivity(Intent intent) => Android.Phone.StartActivity(intent);
        /// <summary>
        /// Always returns null, whereas Android returns the current sticky broadcast that matches
        /// the filter, if one exists.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { Android.Phone.RegisterReceiver(receiver, filter); return null; }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(Context baseContext) { BaseContext = baseContext; }
        public Context BaseContext { get; internal set; }
    }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000 }

    public class Intent : Java.Lang.Object
    {
        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, Java.Lang.Class.FromType(type)); }
        public Intent(Intent o) { Action = o.Action; Data = o.Data; Component = o.Component; Package = o.Package; Flags = o.Flags; Extras.PutAll(o.Extras); }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public ComponentName Component { get; private set; }
        public string Package { get; set; }
        public ActivityFlags Flags { get; private set; }
        /// <summary>The extras; the stand-in's Play services put their results here.</summary>
        public Android.OS.Bundle Extras { get; } = new Android.OS.Bundle();

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent PutExtra(string name, string value) { Extras.Put(name, value); return this; }
        public string GetStringExtra(string name) => Extras.GetString(name);
        public Intent PutExtra(string name, bool value) { Extras.Put(name, value); return this; }
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.Get(name) is bool b ? b : defaultValue;
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetComponent(ComponentName component) { Component = component; return this; }
        public Intent SetClassName(string packageName, string className) => SetComponent(new ComponentName(packageName, className));

        /// <summary>Android's filterEquals: action, data and component (not extras).</summary>
        internal bool FilterEquals(Intent o) => o != null && Action == o.Action && Data?.ToString() == o.Data?.ToString()
            && Component?.ClassName == o.Component?.ClassName && Component?.PackageName == o.Component?.PackageName;

        public override string ToString() => Component?.ClassName ?? Action ?? "(intent)";
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Actions.Add(action); }
        public List<string> Actions { get; } = new List<string>();
        /// <summary>
        /// Only the action is checked, and the result is a bool; Android's match also tests
        /// categories, type and data and returns a match code.
        /// </summary>
        public bool Match(Intent intent) => intent?.Action != null && Actions.Contains(intent.Action);
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public ComponentName(Context pkg, Java.Lang.Class cls) : this(pkg?.PackageName, cls.Name) { Type = cls.Type; }
        public string PackageName { get; }
        public string ClassName { get; }
        /// <summary>The app class this component names, when it is one of the app's own.</summary>
        public Type Type { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Exported { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class IntentSender : Java.Lang.Object
    {
        public class SendIntentException : Java.Lang.Exception { }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800 }

    [Flags]
    public enum ForegroundService { TypeLocation = 8 }

    [Flags]
    public enum PackageInfoFlags { MatchDefaultOnly = 0x10000 }

    public class ResolveInfo : Java.Lang.Object
    {
        public Intent Intent { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The app's launcher intent (MAIN), for its own package only.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
            => packageName == Android.Phone.PackageName ? new Intent("android.intent.action.MAIN") { Package = packageName } : null;

        /// <summary>An activity answers if the phone has one for the intent's action or component.</summary>
        public ResolveInfo ResolveActivity(Intent intent, PackageInfoFlags flags)
            => Android.Phone.CanResolve(intent) ? new ResolveInfo { Intent = intent } : null;
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Label { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public Android.Content.PM.ForegroundService ForegroundServiceType { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    // Not inherited: each class gets the filters of its own manifest entry.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public class Activity : ContextWrapper
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();
        public void SetTheme(int resid) { }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }

        internal void PerformCreate(Bundle b) => OnCreate(b);
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
    }

    public class Application : ContextWrapper
    {
        public Application() { }
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
        public virtual void OnCreate() { }

        static Android.Content.Context _context;
        /// <summary>The app's context; the host sets it to the app's Application (a plain one otherwise).</summary>
        public static Android.Content.Context Context
        {
            get { return _context ??= new Application(); }
            set { _context = value; }
        }
    }

    public enum StartCommandResult { NotSticky = 2, Sticky = 1 }

    [Flags]
    public enum StartCommandFlags { None = 0, Redelivery = 1, Retry = 2 }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);

        /// <summary>The notification this service runs in the foreground with, if any.</summary>
        public Notification ForegroundNotification { get; private set; }
        public void StartForeground(int id, Notification notification)
        {
            ForegroundNotification = notification;
            Android.Phone.NotificationManager.Notify(id, notification);
        }
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x8000000, Immutable = 0x4000000, Mutable = 0x2000000 }

    /// <summary>
    /// A token for an intent the phone sends later. Matching requests (same kind, code and
    /// intent) give the same token; UpdateCurrent replaces its extras.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        public bool IsBroadcast { get; private set; }
        public int RequestCode { get; private set; }
        public Intent Intent { get; private set; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(true, requestCode, intent, flags);
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(false, requestCode, intent, flags);

        static PendingIntent Get(bool broadcast, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (Android.Phone.PendingIntents)
            {
                // Flags other than UpdateCurrent are ignored: without that flag an existing token
                // is returned unchanged, and flags such as Immutable change nothing.
                var p = Android.Phone.PendingIntents.FirstOrDefault(x => x.IsBroadcast == broadcast && x.RequestCode == requestCode && x.Intent.FilterEquals(intent));
                if (p == null)
                    Android.Phone.PendingIntents.Add(p = new PendingIntent { IsBroadcast = broadcast, RequestCode = requestCode, Intent = new Intent(intent) });
                else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                    p.Intent = new Intent(intent);
                return p;
            }
        }

        public void Send() => Send(null);

        /// <summary>Sends the intent, with the extras of fillIn added: a broadcast reaches its receiver, an activity intent is started.</summary>
        public void Send(Intent fillIn)
        {
            var intent = new Intent(Intent);
            // The fill-in extras are added even when the token was made with Immutable; Android
            // ignores the fill-in intent of an immutable PendingIntent.
            intent.Extras.PutAll(fillIn?.Extras);
            if (IsBroadcast)
                Android.Phone.SendBroadcast(intent);
            else
                Android.Phone.StartActivity(intent);
        }
    }
}
