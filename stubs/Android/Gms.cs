// Stand-in for Google Play services (Xamarin.GooglePlayServices: Android.Gms.Tasks,
// .Location, .Common): the fused location provider, activity recognition, geofencing and
// the location settings check of a quiet phone. Each client keeps what the app gave it; the
// host delivers fixes, activities and geofence crossings through Android.Phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Location = Android.Locations.Location;

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener { void OnSuccess(Java.Lang.Object result); }
    public interface IOnFailureListener { void OnFailure(Java.Lang.Exception e); }
    public interface IOnCanceledListener { void OnCanceled(); }

    public abstract class CancellationToken : Java.Lang.Object { }

    /// <summary>
    /// A Play services task: listeners run when it completes, at once when it already has.
    /// </summary>
    public abstract class Task : Java.Lang.Object
    {
        readonly List<object> _listeners = new List<object>();
        int _state; // 0 pending, 1 success, 2 failure, 3 canceled
        Java.Lang.Object _result;
        Java.Lang.Exception _error;

        public Task AddOnSuccessListener(IOnSuccessListener listener) => Add(listener);
        /// <summary>
        /// The activity is ignored, so the listener is never removed when the activity stops, as
        /// Play services does for activity-scoped listeners.
        /// </summary>
        public Task AddOnSuccessListener(Activity activity, IOnSuccessListener listener) => Add(listener);
        public Task AddOnFailureListener(IOnFailureListener listener) => Add(listener);
        public Task AddOnFailureListener(Activity activity, IOnFailureListener listener) => Add(listener);
        public Task AddOnCanceledListener(IOnCanceledListener listener) => Add(listener);

        /// <summary>
        /// Listeners run on the thread that completes the task or adds them, not on the main thread
        /// where Play services runs them by default.
        /// </summary>
        Task Add(object listener)
        {
            lock (_listeners)
                if (_state == 0) { _listeners.Add(listener); return this; }
            Call(listener);
            return this;
        }

        internal void SetResult(Java.Lang.Object result) => Complete(1, result, null);
        internal void SetError(Java.Lang.Exception e) => Complete(2, null, e);
        internal void SetCanceled() => Complete(3, null, null);

        void Complete(int state, Java.Lang.Object result, Java.Lang.Exception e)
        {
            object[] listeners;
            lock (_listeners)
            {
                if (_state != 0) return;
                _state = state; _result = result; _error = e;
                listeners = _listeners.ToArray();
                _listeners.Clear();
            }
            foreach (var l in listeners) Call(l);
        }

        void Call(object l)
        {
            if (_state == 1 && l is IOnSuccessListener s) s.OnSuccess(_result);
            else if (_state == 2 && l is IOnFailureListener f) f.OnFailure(_error);
            else if (_state == 3 && l is IOnCanceledListener c) c.OnCanceled();
        }
    }

    internal sealed class PlayTask : Task
    {
        internal static PlayTask Done(Java.Lang.Object result = null) { var t = new PlayTask(); t.SetResult(result); return t; }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult { public const int Success = 0; }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>The quiet phone has Play services (the host may set another result code).</summary>
        public int ResultCode { get; set; } = ConnectionResult.Success;
        public int IsGooglePlayServicesAvailable(Context context) => ResultCode;
    }
}

namespace Android.Gms.Common.Apis
{
    public static class CommonStatusCodes { public const int ResolutionRequired = 6; }

    public class ApiException : Java.Lang.Exception
    {
        public ApiException(int statusCode, string message) : base(message) { StatusCode = statusCode; }
        public int StatusCode { get; }
    }

    public class ResolvableApiException : ApiException
    {
        public ResolvableApiException(int statusCode, string message) : base(statusCode, message) { }
        /// <summary>Shows the system's dialog that fixes the settings.</summary>
        public void StartResolutionForResult(Activity activity, int requestCode) => Android.Phone.Show($"settings dialog: {Message}");
    }
}

namespace Android.Gms.Location
{
    using Android.Gms.Tasks;
    using Android.Gms.Common.Apis;
    using Location = Android.Locations.Location;

    public static class LocationServices
    {
        public static SettingsClient GetSettingsClient(Activity activity) => new SettingsClient();
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context) => Android.Phone.FusedLocation;
        public static GeofencingClient GetGeofencingClient(Context context) => Android.Phone.Geofencing;
    }

    public static class LocationSettingsStatusCodes { public const int SettingsChangeUnavailable = 8502; }

    public class SettingsClient : Java.Lang.Object
    {
        /// <summary>Succeeds while the phone's location providers are on; otherwise needs the user's resolution.</summary>
        public Task CheckLocationSettings(LocationSettingsRequest request)
        {
            var t = new PlayTask();
            var lm = Android.Phone.LocationManager;
            // The request is ignored: both the GPS and network providers must be on, whatever
            // priority it asks for.
            if (lm.IsProviderEnabled(Android.Locations.LocationManager.GpsProvider) && lm.IsProviderEnabled(Android.Locations.LocationManager.NetworkProvider))
                t.SetResult(null);
            else
                t.SetError(new ResolvableApiException(CommonStatusCodes.ResolutionRequired, "Location is switched off"));
            return t;
        }
    }

    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;
        static readonly int[] ValidPriorities = { 100, 102, 104, 105 };

        public static LocationRequest Create() => new LocationRequest();

        public long Interval { get; private set; } = 3600000;
        public long FastestInterval { get; private set; } = 600000;
        public long MaxWaitTime { get; private set; }
        public int Priority { get; private set; } = 102;
        public float SmallestDisplacement { get; private set; }
        public bool IsWaitForAccurateLocation { get; private set; }

        public LocationRequest SetInterval(long millis) { Interval = millis; return this; }
        public LocationRequest SetFastestInterval(long millis) { FastestInterval = millis; return this; }
        public LocationRequest SetMaxWaitTime(long millis) { MaxWaitTime = millis; return this; }
        public LocationRequest SetSmallestDisplacement(float meters) { SmallestDisplacement = meters; return this; }
        public LocationRequest SetWaitForAccurateLocation(bool wait) { IsWaitForAccurateLocation = wait; return this; }

        /// <summary>As Play services: only the known priorities (100, 102, 104, 105) are accepted.</summary>
        public LocationRequest SetPriority(int priority)
        {
            if (!ValidPriorities.Contains(priority))
                throw new Java.Lang.IllegalArgumentException($"invalid quality constant: {priority}");
            Priority = priority;
            return this;
        }
    }

    public class LocationSettingsRequest : Java.Lang.Object
    {
        public IList<LocationRequest> Requests { get; } = new List<LocationRequest>();

        public class Builder : Java.Lang.Object
        {
            readonly LocationSettingsRequest _r = new LocationSettingsRequest();
            public Builder AddLocationRequest(LocationRequest request) { _r.Requests.Add(request); return this; }
            public LocationSettingsRequest Build() => _r;
        }
    }

    public class LocationResult : Java.Lang.Object
    {
        internal const string Extra = "com.google.android.gms.location.EXTRA_LOCATION_RESULT";
        public LocationResult(IList<Location> locations) { Locations = locations; }
        public IList<Location> Locations { get; }
        public static LocationResult ExtractResult(Intent intent) => intent?.Extras.Get(Extra) as LocationResult;
    }

    /// <summary>The fused location provider: the update requests the app made, and its waiting one-off requests.</summary>
    public class FusedLocationProviderClient : Java.Lang.Object
    {
        public Dictionary<PendingIntent, LocationRequest> Requests { get; } = new Dictionary<PendingIntent, LocationRequest>();
        internal readonly List<(int Priority, PlayTask Task)> Waiting = new List<(int, PlayTask)>();

        public Task RequestLocationUpdates(LocationRequest request, PendingIntent callbackIntent)
        {
            lock (Requests) Requests[callbackIntent] = request;
            return PlayTask.Done();
        }

        public Task RemoveLocationUpdates(PendingIntent callbackIntent)
        {
            if (callbackIntent != null)
                lock (Requests) Requests.Remove(callbackIntent);
            return PlayTask.Done();
        }

        /// <summary>The last fix the phone had, or null.</summary>
        public System.Threading.Tasks.Task<Location> GetLastLocationAsync() => System.Threading.Tasks.Task.FromResult(Android.Phone.LastLocation);

        /// <summary>Answers with the phone's position at once when it has one, else with its next fix.</summary>
        public Task GetCurrentLocation(int priority, CancellationToken token)
        {
            // The token is ignored, so cancelling it never cancels the task as it would in Play
            // services. With a fix on hand, the task completes at once with that fix rather than
            // with a newly measured one.
            var t = new PlayTask();
            var now = Android.Phone.LastLocation;
            if (now != null)
                t.SetResult(Android.Phone.Fresh(now));
            else
                lock (Waiting) Waiting.Add((priority, t));
            return t;
        }
    }

    public class DetectedActivity : Java.Lang.Object
    {
        public const int InVehicle = 0, OnBicycle = 1, OnFoot = 2, Still = 3, Unknown = 4, Tilting = 5, Walking = 7, Running = 8;
        public DetectedActivity(int activityType, int confidence) { Type = activityType; Confidence = confidence; }
        public int Type { get; }
        /// <summary>0 to 100.</summary>
        public int Confidence { get; }
    }

    public class ActivityTransition : Java.Lang.Object
    {
        public const int ActivityTransitionEnter = 0, ActivityTransitionExit = 1;
        public int ActivityType { get; private set; }
        public int TransitionType { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly ActivityTransition _t = new ActivityTransition();
            public Builder SetActivityType(int activityType) { _t.ActivityType = activityType; return this; }
            public Builder SetActivityTransition(int transition) { _t.TransitionType = transition; return this; }
            /// <summary>
            /// Returns the transition even when a type was never set, leaving 0 (InVehicle, enter);
            /// Play services throws IllegalStateException for an unset activity or transition type.
            /// </summary>
            public ActivityTransition Build() => _t;
        }
    }

    public class ActivityTransitionRequest : Java.Lang.Object
    {
        public ActivityTransitionRequest(IList<ActivityTransition> transitions) { Transitions = transitions; }
        public IList<ActivityTransition> Transitions { get; }
    }

    public class ActivityTransitionEvent : Java.Lang.Object
    {
        public ActivityTransitionEvent(int activityType, int transitionType, long elapsedRealTimeNanos) { ActivityType = activityType; TransitionType = transitionType; ElapsedRealTimeNanos = elapsedRealTimeNanos; }
        public int ActivityType { get; }
        public int TransitionType { get; }
        public long ElapsedRealTimeNanos { get; }
    }

    public class ActivityTransitionResult : Java.Lang.Object
    {
        internal const string Extra = "com.google.android.location.internal.EXTRA_ACTIVITY_TRANSITION_RESULT";
        public ActivityTransitionResult(IList<ActivityTransitionEvent> events) { TransitionEvents = events; }
        public IList<ActivityTransitionEvent> TransitionEvents { get; }
        public static bool HasResult(Intent intent) => ExtractResult(intent) != null;
        public static ActivityTransitionResult ExtractResult(Intent intent) => intent?.Extras.Get(Extra) as ActivityTransitionResult;
    }

    public class ActivityRecognitionResult : Java.Lang.Object
    {
        internal const string Extra = "com.google.android.location.internal.EXTRA_ACTIVITY_RESULT";
        public ActivityRecognitionResult(IList<DetectedActivity> probable, long time, long elapsedRealtimeMillis)
        { ProbableActivities = probable; Time = time; ElapsedRealtimeMillis = elapsedRealtimeMillis; }
        public IList<DetectedActivity> ProbableActivities { get; }
        public DetectedActivity MostProbableActivity => ProbableActivities.OrderByDescending(a => a.Confidence).FirstOrDefault();
        /// <summary>UTC milliseconds since 1970.</summary>
        public long Time { get; }
        public long ElapsedRealtimeMillis { get; }
        public static bool HasResult(Intent intent) => ExtractResult(intent) != null;
        public static ActivityRecognitionResult ExtractResult(Intent intent) => intent?.Extras.Get(Extra) as ActivityRecognitionResult;
    }

    /// <summary>Activity recognition: the transition and periodic update requests, kept phone-wide.</summary>
    public class ActivityRecognitionClient : Java.Lang.Object
    {
        public ActivityRecognitionClient(Context context) { }

        public static Dictionary<PendingIntent, ActivityTransitionRequest> TransitionRequests => Android.Phone.ActivityTransitionRequests;
        public static Dictionary<PendingIntent, long> UpdateRequests => Android.Phone.ActivityUpdateRequests;

        public Task RequestActivityTransitionUpdates(ActivityTransitionRequest request, PendingIntent intent)
        {
            lock (TransitionRequests) TransitionRequests[intent] = request;
            return PlayTask.Done();
        }

        public Task RemoveActivityTransitionUpdates(PendingIntent intent)
        {
            if (intent != null) lock (TransitionRequests) TransitionRequests.Remove(intent);
            return PlayTask.Done();
        }

        public Task RequestActivityUpdates(long detectionIntervalMillis, PendingIntent intent)
        {
            lock (UpdateRequests) UpdateRequests[intent] = detectionIntervalMillis;
            return PlayTask.Done();
        }

        public System.Threading.Tasks.Task RemoveActivityUpdatesAsync(PendingIntent intent)
        {
            if (intent != null) lock (UpdateRequests) UpdateRequests.Remove(intent);
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }

    public interface IGeofence
    {
        string RequestId { get; }
    }

    public class Geofence : Java.Lang.Object, IGeofence
    {
        public const int GeofenceTransitionEnter = 1, GeofenceTransitionExit = 2;
        public const long NeverExpire = -1;
        public string RequestId { get; internal set; }
        public double Latitude { get; internal set; }
        public double Longitude { get; internal set; }
        /// <summary>Metres.</summary>
        public float Radius { get; internal set; }
        public int TransitionTypes { get; internal set; }
        public long ExpirationDuration { get; internal set; }
    }

    public class GeofenceBuilder : Java.Lang.Object
    {
        readonly Geofence _g = new Geofence();
        public GeofenceBuilder SetRequestId(string requestId) { _g.RequestId = requestId; return this; }
        public GeofenceBuilder SetCircularRegion(double latitude, double longitude, float radius) { _g.Latitude = latitude; _g.Longitude = longitude; _g.Radius = radius; return this; }
        public GeofenceBuilder SetExpirationDuration(long durationMillis) { _g.ExpirationDuration = durationMillis; return this; }
        public GeofenceBuilder SetTransitionTypes(int transitionTypes) { _g.TransitionTypes = transitionTypes; return this; }
        /// <summary>
        /// Builds without checks; Play services throws when the request id, region, transition
        /// types or expiration were not set.
        /// </summary>
        public IGeofence Build() => _g;
    }

    public class GeofencingRequest : Java.Lang.Object
    {
        public const int InitialTriggerEnter = 1;
        public IList<IGeofence> Geofences { get; } = new List<IGeofence>();
        public int InitialTrigger { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly GeofencingRequest _r = new GeofencingRequest();
            public Builder SetInitialTrigger(int initialTrigger) { _r.InitialTrigger = initialTrigger; return this; }
            public Builder AddGeofences(IList<IGeofence> geofences) { foreach (var g in geofences) _r.Geofences.Add(g); return this; }
            /// <summary>
            /// Builds even with no geofences, where Play services throws IllegalArgumentException.
            /// </summary>
            public GeofencingRequest Build() => _r;
        }
    }

    public class GeofencingEvent : Java.Lang.Object
    {
        internal const string Extra = "com.google.android.location.intent.extra.geofence";
        /// <summary>
        /// Always false here; in Play services it is true when the intent carries an error code,
        /// such as geofencing being unavailable.
        /// </summary>
        public bool HasError => false;
        public int GeofenceTransition { get; internal set; }
        public IList<IGeofence> TriggeringGeofences { get; internal set; }
        public Location TriggeringLocation { get; internal set; }
        public static GeofencingEvent FromIntent(Intent intent) => intent?.Extras.Get(Extra) as GeofencingEvent;
    }

    /// <summary>
    /// The geofences the app set, with the PendingIntent each reports to. The phone checks every
    /// fix against them and sends enter/exit transitions (Android.Phone.SendLocation).
    /// </summary>
    public class GeofencingClient : Java.Lang.Object
    {
        public List<(Geofence Fence, PendingIntent Intent)> Fences { get; } = new List<(Geofence, PendingIntent)>();
        /// <summary>Request ids the phone is inside of.</summary>
        internal readonly HashSet<string> Inside = new HashSet<string>();

        /// <summary>A fence with the id of an existing one replaces it.</summary>
        public Task AddGeofences(GeofencingRequest request, PendingIntent intent)
        {
            // No cap on the number of fences; Play services fails the task once an app has more
            // than 100 geofences.
            lock (Fences)
                foreach (Geofence g in request.Geofences)
                {
                    Fences.RemoveAll(f => f.Fence.RequestId == g.RequestId);
                    Inside.Remove(g.RequestId);
                    Fences.Add((g, intent));
                }
            var here = Android.Phone.LastLocation;
            if (here != null && (request.InitialTrigger & GeofencingRequest.InitialTriggerEnter) != 0)
                Android.Phone.CheckGeofences(here, request.Geofences.Select(g => g.RequestId).ToList());
            return PlayTask.Done();
        }

        public Task RemoveGeofences(IList<string> requestIds)
        {
            lock (Fences)
            {
                Fences.RemoveAll(f => requestIds.Contains(f.Fence.RequestId));
                Inside.RemoveWhere(requestIds.Contains);
            }
            return PlayTask.Done();
        }
    }
}
