// Stand-in for the smaller Android namespaces (Mono.Android): permissions, log, window,
// settings, uri, colour, html text, toast, location, sensors and bluetooth of a quiet
// phone. Only the members the app uses; the host drives them through Android.Phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
            public const string ActivityRecognition = "android.permission.ACTIVITY_RECOGNITION";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
        }
    }
}

namespace Android.Util
{
    /// <summary>Logcat: nobody reads the phone's log.</summary>
    public static class Log
    {
        /// <summary>
        /// Writes nothing and returns 0, unlike Android's Log, which writes to logcat and returns
        /// the number of bytes written.
        /// </summary>
        public static int Info(string tag, string msg) => 0;
        public static int Error(string tag, string msg) => 0;
    }
}

namespace Android.Views
{
    public enum WindowFeatures { ActionBar = 8 }
    public enum SoftInput { AdjustResize = 16 }

    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// Always returns true and changes nothing; Android returns whether the feature is on and
        /// throws if content was already added.
        /// </summary>
        public bool RequestFeature(WindowFeatures feature) => true;
        public void SetSoftInputMode(SoftInput mode) { }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionIgnoreBatteryOptimizationSettings = "android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS";
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _s;
        Uri(string s) { _s = s; }
        /// <summary>
        /// Joins the parts as given, without the encoding Android's FromParts applies to the
        /// scheme-specific part and the fragment.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));
        public override string ToString() => _s;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int _argb;
        Color(int argb) { _argb = argb; }
        /// <summary>"#RRGGBB" or "#AARRGGBB".</summary>
        public static Color ParseColor(string s)
        {
            // Reads hex only. Android also takes names such as "red" and throws
            // IllegalArgumentException for lengths other than 7 or 9. Here non-hex text throws
            // .NET's FormatException and other lengths pass, e.g. "#FFF" gives 0x00000FFF with
            // alpha 0.
            var v = Convert.ToUInt32(s.TrimStart('#'), 16);
            return new Color((int)(s.Length == 7 ? v | 0xFF000000 : v));
        }
        public static implicit operator int(Color c) => c._argb;
    }
}

namespace Android.Media
{
    public class AudioAttributes : Java.Lang.Object { }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence { }

    public enum FromHtmlOptions { ModeLegacy = 0 }

    /// <summary>Styled text: here the text of the HTML with its tags dropped.</summary>
    public class Spanned : Java.Lang.Object, ISpanned
    {
        readonly string _text;
        internal Spanned(string html)
        {
            var t = Regex.Replace(html ?? "", @"<br\s*/?>|</p>", "\n", RegexOptions.IgnoreCase);
            _text = System.Net.WebUtility.HtmlDecode(Regex.Replace(t, "<[^>]*>", "")).Trim();
        }
        public override string ToString() => _text;
    }

    public static class Html
    {
        public static ISpanned FromHtml(string source, FromHtmlOptions flags) => new Spanned(source);
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        string _text;
        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast { _text = text };
        public void Show()
        {
            lock (Android.Phone.Toasts) Android.Phone.Toasts.Add(_text);
            Android.Phone.Show("toast: " + _text);
        }
    }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        /// <summary>Providers switched on in the phone's settings (the host may switch them off).</summary>
        public HashSet<string> Enabled { get; } = new HashSet<string> { GpsProvider, NetworkProvider };
        public bool IsProviderEnabled(string provider) => Enabled.Contains(provider);
    }

    public class Location : Java.Lang.Object
    {
        float _speed, _accuracy;
        public Location() { }
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        /// <summary>UTC milliseconds since 1970.</summary>
        public long Time { get; set; }
        public float Bearing { get; set; }
        public float Speed { get => _speed; set { _speed = value; HasSpeed = true; } }
        public float Accuracy { get => _accuracy; set { _accuracy = value; HasAccuracy = true; } }
        public bool HasSpeed { get; private set; }
        public bool HasAccuracy { get; private set; }
    }
}

namespace Android.Hardware
{
    public enum SensorType { LinearAcceleration = 10, SignificantMotion = 17 }
    public enum SensorDelay { Normal = 3 }
    public enum SensorStatus { AccuracyHigh = 3 }

    public class Sensor : Java.Lang.Object
    {
        public Sensor(SensorType type) { Type = type; }
        public SensorType Type { get; }
    }

    public class SensorEvent : Java.Lang.Object
    {
        public Sensor Sensor { get; set; }
        public IList<float> Values { get; set; }
    }

    public interface ISensorEventListener
    {
        void OnAccuracyChanged(Sensor sensor, [Android.Runtime.GeneratedEnum] SensorStatus accuracy);
        void OnSensorChanged(SensorEvent e);
    }

    public class TriggerEvent : Java.Lang.Object
    {
        public Sensor Sensor { get; set; }
        public IList<float> Values { get; set; }
    }

    public abstract class TriggerEventListener : Java.Lang.Object
    {
        public abstract void OnTrigger(TriggerEvent e);
    }

    /// <summary>The phone's sensors and who listens to them; the host feeds samples (Android.Phone).</summary>
    public class SensorManager : Java.Lang.Object
    {
        public List<Sensor> Sensors { get; } = new List<Sensor> { new Sensor(SensorType.LinearAcceleration), new Sensor(SensorType.SignificantMotion) };
        public List<(ISensorEventListener Listener, Sensor Sensor)> Listeners { get; } = new List<(ISensorEventListener, Sensor)>();
        /// <summary>One-shot trigger requests; a trigger fires once and is then removed.</summary>
        public List<(TriggerEventListener Listener, Sensor Sensor)> TriggerListeners { get; } = new List<(TriggerEventListener, Sensor)>();

        public Sensor GetDefaultSensor(SensorType type) => Sensors.FirstOrDefault(s => s.Type == type);

        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay samplingPeriod, int maxReportLatencyUs)
        {
            if (sensor == null) return false;
            // The sampling period and latency are ignored.
            lock (Listeners) if (!Listeners.Contains((listener, sensor))) Listeners.Add((listener, sensor));
            return true;
        }

        public void UnregisterListener(ISensorEventListener listener) { lock (Listeners) Listeners.RemoveAll(l => l.Listener == listener); }

        /// <summary>
        /// Accepts any sensor, even null, and returns true; Android throws for null and returns
        /// false for a sensor that is not one-shot.
        /// </summary>
        public bool RequestTriggerSensor(TriggerEventListener listener, Sensor sensor)
        {
            lock (TriggerListeners) if (!TriggerListeners.Contains((listener, sensor))) TriggerListeners.Add((listener, sensor));
            return true;
        }

        public bool CancelTriggerSensor(TriggerEventListener listener, Sensor sensor)
        {
            lock (TriggerListeners) return TriggerListeners.Remove((listener, sensor));
        }
    }
}

namespace Android.Bluetooth
{
    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        /// <summary>The phone's adapter (null on a phone without bluetooth).</summary>
        public static BluetoothAdapter DefaultAdapter => Android.Phone.Bluetooth;
        /// <summary>Switched on or off by the user (the host).</summary>
        public bool IsEnabled { get; set; }
    }
}
