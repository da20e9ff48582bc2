/*
 * Runs a foreground location service that ties fused location updates, movement-based location
 * settings, geofencing and beacon region monitoring together through shared static state. The
 * activity setters (stationary, vehicle, bicycle, on foot, running) each pick the matching entry
 * from LocParameters and pass it to ChangeLocationParameterRequest. That method rebuilds the
 * LocationRequest and re-registers one cached broadcast PendingIntent, but only when some value
 * differs. OnStartCommand builds the first request and starts geofencing and beacon monitoring; it
 * also starts activity recognition and motion sensors when the platform level or motion permission
 * allows. One-shot fixes from GetCurrentLocation arrive in the nested OnSuccessListener, which
 * forwards the point, may add helper zones and may reapply the still settings. Beacon regions are
 * recalculated through CheckIfRegionsChanged, and on region entry the service ranges for a limited
 * time, collecting results under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Content;
using Android.Util;
using Android.Gms.Location;
using Java.Interop;
using System.Threading.Tasks;
using AltBeaconOrg.BoundBeacon;
using Android.OS;
using DormeLia.Common.Model;
using DormeLia.Common.Interface;
using DormeLia.BLL_Track;
using DormeLia.Common;
using AndroidX.Activity;
using Sentry;
using AndroidX.Fragment.App;
using Location = Android.Locations.Location;

namespace DormeLia.BLL_Android
{
    /// <summary>
    /// Declared as a location-type foreground service, which is what lets
    /// CreateNotificationForBackground call StartForeground while location updates keep arriving in
    /// the background.
    /// </summary>
    [Service(Label = "GARSATORTrackingService", 
             Enabled = true, 
             Exported=true, 
             ForegroundServiceType = Android.Content.PM.ForegroundService.TypeLocation)]
    public class TrackingService : Service, IMonitorNotifier, IRangeNotifier, Android.Gms.Tasks.IOnSuccessListener
    {
        /// <summary>
        /// Notification id handed to StartForeground; it must be non-zero for the service to be
        /// promoted to the foreground.
        /// </summary>
        int SERVICE_RUNNING_NOTIFICATION_ID = 10;

        public static string Tag;
        private AccelerometerHandler _accelerometerHandler = null;
        /// <summary>
        /// Cached broadcast intent shared by RequestLocationUpdates and RemoveLocationUpdates;
        /// keeping it static lets a removal target the same intent the updates were registered
        /// with.
        /// </summary>
        private static PendingIntent _mlocationPendingIntent;
        /// <summary>
        /// Backing flags for the activity properties below; setting any one of them to true sets
        /// the others to false.
        /// </summary>
        private static bool _isStationary = false;
        private static bool _isInVehicle = false;
        private static bool _isOnBicycle = false;
        private static bool _isRunning = false;
        private static bool _isOnFoot = false;
        public static ActivityRecognitionHandler Acr { get; set; }
        public static List<LocationParameter> LocParameters;
        /// <summary>
        /// Time of the last accepted parameter refresh; starting at MinValue lets the first
        /// RefreshLocationParameters call pass the 30-minute throttle.
        /// </summary>
        private static DateTime refreshLocation = DateTime.MinValue;
        private static object _lockRefreshobject = new object();
        private static FusedLocationProviderClient _fusedLocationClient;
        /// <summary>
        /// False after OnCreate, so the first OnStartCommand skips building the notification
        /// OnCreate already built; each later start command rebuilds it.
        /// </summary>
        private static bool _callMessage = false;
        /// <summary>
        /// Defaults until ChangeLocationParameterRequest overwrites them: 5*60*1000 = 300,000 ms
        /// interval, 30,000 ms fastest interval, 2*30*60*1000 = 3,600,000 ms maximum wait and 50
        /// for the smallest displacement.
        /// </summary>
        private static long _updateinterval =5 * 60 * 1000;        
        private static long _fastestupdateinterval = (30 * 1000);
        private static long _maxwaittime = (2 * 30 * 60 * 1000);
        private static float _smallestDisplacement = 50;
        /// <summary>
        /// Set by GetCurrentLocation and cleared by OnSuccessListener once it has added helper
        /// zones for a fix that carries coordinates.
        /// </summary>
        private static bool setStill = false;
        /// <summary>
        /// Armed by GetCurrentLocation and cleared by OnSuccessListener only when it actually runs
        /// the distance check.
        /// </summary>
        private static bool _checkDistance = false;

        public static GeofencingHandler GeofencingHandling { get; set; }

        /// <summary>
        /// Creates the broadcast PendingIntent aimed at LocationUpdatesBroadcastReceiver on the
        /// first call and returns the cached one afterwards. On Android 12 (S) and later a
        /// mutability flag is mandatory. Mutable lets the fused provider add the location results
        /// to the intent it delivers.
        /// </summary>
        private static PendingIntent GetPendingIntent(Android.Content.Context context)
        {
            if (_mlocationPendingIntent != null)
                return _mlocationPendingIntent;

            Intent intent = new Intent(context, typeof(DormeLia.BLL_Android.Receiver.LocationUpdatesBroadcastReceiver));
            intent.SetAction(DormeLia.BLL_Android.Receiver.LocationUpdatesBroadcastReceiver.ActionProcessUpdates);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                _mlocationPendingIntent = PendingIntent.GetBroadcast(context, 0, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable);
            }
            else
            {
                _mlocationPendingIntent = PendingIntent.GetBroadcast(context, 0, intent, PendingIntentFlags.UpdateCurrent);
            }

            return _mlocationPendingIntent;
        }
        public static bool IsServiceRunning { get; set; }
        public static bool ActivityIsRunning { get; set; }
        public static LocationParameter Currentparameters { get; set; }
        /// <summary>
        /// Reads return the stored flag. Setting false only stores it. Setting true can switch to
        /// the still parameters and request a fix.
        /// </summary>
        public static bool IsStationary
        {
            get
            {
                return _isStationary;
            }   
            set
            {
                var oldvalue = _isStationary;
                _isStationary = value;
                if (value)
                {
                    // Work is redone even when the flag was already true if Priority is still high
                    // accuracy. Priority starts as high accuracy, so the first stationary report
                    // always applies the still parameters. After that, Priority holds the still
                    // entry's own priority, which normally stops repeated reports from doing
                    // anything.
                    if (oldvalue != value || Priority == LocationRequest.PriorityHighAccuracy)
                    {
                        // Switches only if no parameters are active yet, the active ones belong to
                        // another activity, or high accuracy is still in effect.
                        if (Currentparameters == null || Currentparameters.Activity != ActivityType.IcStill || Priority == LocationRequest.PriorityHighAccuracy)
                        {
                            Currentparameters = LocParameters.Where(x => x.Activity == ActivityType.IcStill).FirstOrDefault();
                            // Does nothing when LocParameters holds no still entry, because
                            // ChangeLocationParameterRequest returns on null.
                            ChangeLocationParameterRequest(Currentparameters, null);
                            // These setters receive false, which only stores the flag, so they do
                            // not call back into this setter.
                            IsOnBicycle = false;
                            IsInVehicle = false;
                            IsOnFoot = false;
                            IsRunning = false;
                            // setGeofenceStill true skips the 60-second freshness gate in
                            // GetCurrentLocation and makes the listener place helper zones at the
                            // resulting fix. The third argument keeps the still priority instead
                            // of forcing high accuracy.
                            GetCurrentLocation(true, false, true);
                        }
                    }
                }
            } 
        }
        /// <summary>
        /// Setting true applies the vehicle parameters only if they are not already active, but it
        /// clears the other activity flags every time. Those setters get false, which only stores
        /// the value.
        /// </summary>
        public static bool IsInVehicle
        {
            get
            {
                return _isInVehicle;
            }
            set
            {
                _isInVehicle = value;
                if (value)
                {
                    if (Currentparameters == null || Currentparameters.Activity != ActivityType.IcInVehicle)
                    {
                        Currentparameters = LocParameters.Where(x => x.Activity == ActivityType.IcInVehicle).FirstOrDefault();
                        ChangeLocationParameterRequest(Currentparameters, null);
                        // Uses high accuracy and fires only if the receiver's last geopoint is
                        // older than 60 seconds.
                        GetCurrentLocation(false, false);
                    }
                    IsOnBicycle = false;
                    IsStationary = false;
                    IsOnFoot = false;
                    IsRunning = false;
                }
            }
        }
        /// <summary>
        /// Same pattern as IsInVehicle, for the bicycle parameters.
        /// </summary>
        public static bool IsOnBicycle
        {
            get
            {
                return _isOnBicycle;
            }
            set
            {
                _isOnBicycle = value;
                if (value)
                {
                    if (Currentparameters == null || Currentparameters.Activity != ActivityType.IcOnBicycle)
                    {
                        Currentparameters = LocParameters.Where(x => x.Activity == ActivityType.IcOnBicycle).FirstOrDefault();
                        ChangeLocationParameterRequest(Currentparameters, null);
                        GetCurrentLocation(false, false);
                    }
                
                    IsInVehicle = false;
                    IsStationary = false;
                    IsOnFoot = false;
                    IsRunning = false;
                    
                }
            }
        }
        /// <summary>
        /// Same pattern as IsInVehicle, for the on-foot parameters.
        /// </summary>
        public static bool IsOnFoot
        {
            get
            {
                return _isOnFoot;
            }
            set
            {
                _isOnFoot = value;
                if (value)
                {
                    if (Currentparameters == null || Currentparameters.Activity != ActivityType.IcOnFoot)
                    {
                        Currentparameters = LocParameters.Where(x => x.Activity == ActivityType.IcOnFoot).FirstOrDefault();
                        ChangeLocationParameterRequest(Currentparameters, null);
                        GetCurrentLocation(false, false);
                    }

                    IsInVehicle = false;
                    IsStationary = false;
                    IsOnBicycle = false;
                    IsRunning = false;

                }
            }
        }
        /// <summary>
        /// Same pattern as IsInVehicle, for the running parameters.
        /// </summary>
        public static bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            set
            {
                _isRunning = value;
                if (value)
                {
                    if (Currentparameters == null || Currentparameters.Activity != ActivityType.IcOnRun)
                    {
                        Currentparameters = LocParameters.Where(x => x.Activity == ActivityType.IcOnRun).FirstOrDefault();
                        ChangeLocationParameterRequest(Currentparameters, null);
                        GetCurrentLocation(false, false);
                    }
                    IsInVehicle = false;
                    IsStationary = false;
                    IsOnBicycle = false;
                    IsOnFoot = false;
                }
            }
        }
        /// <summary>
        /// Derives the request values from one parameter entry and re-registers location updates
        /// only if something differs from LocRequest. A speed above MinMaxBoundary selects the Max
        /// values; null or lower speed selects the normal ones. Example: MinMaxBoundary 5 and speed
        /// 8 give MaxInterval, MaxFastestInterval and MaxDistanceFilter; speed 3 or null gives
        /// Interval, FastestInterval and MinDistanceFilter. MaxWaitTime and Priority come straight
        /// from the entry.
        /// </summary>
        public static void ChangeLocationParameterRequest(LocationParameter locationParameter, double? speed)
        {
            // Null arrives when LocParameters has no entry for the requested activity; the current
            // request then stays as it is.
            if (locationParameter == null)
                return;

            ErrorHandler.WriteErrorMessage($"Check ChangeLocationParameterRequest - Type {locationParameter.Activity} - Priority {locationParameter.Priority} - Interval: {locationParameter.Interval}/{locationParameter.MaxInterval} - FastestInterval: {locationParameter.FastestInterval}/{locationParameter.MaxFastestInterval} - SmallestDisplacement: {locationParameter.MinDistanceFilter}/{locationParameter.MaxDistanceFilter} - Speed: {speed}", AppMessagetype.Information, "TrackingService", "ChangeLocationParameterRequest");

            var context =  TrackingStarter.ApplicationContex;
            bool changed = false;
            if(speed != null && speed > locationParameter.MinMaxBoundary)
            {
                TrackingService.UpdateInterval = locationParameter.MaxInterval;
                TrackingService.FastestUpdateInterval = locationParameter.MaxFastestInterval;
                TrackingService.SmallestDisplacement = Convert.ToSingle(locationParameter.MaxDistanceFilter);
            }
            else
            {
                TrackingService.UpdateInterval = locationParameter.Interval;
                TrackingService.FastestUpdateInterval = locationParameter.FastestInterval;
                TrackingService.SmallestDisplacement = Convert.ToSingle(locationParameter.MinDistanceFilter);
            }

            // Each comparison also counts a missing LocRequest as changed, so the very first call
            // always registers updates.
            if (LocRequest == null || LocRequest.Interval != UpdateInterval)
                changed = true;
            if (LocRequest == null || LocRequest.FastestInterval != FastestUpdateInterval)
                changed = true;
            if (LocRequest == null || LocRequest.SmallestDisplacement != SmallestDisplacement)
                changed = true;
            if (LocRequest == null || LocRequest.MaxWaitTime != locationParameter.MaxWaitTime)
            {
                TrackingService.MaxWaitTime = locationParameter.MaxWaitTime;
                changed = true;
            }

            if (LocRequest == null || LocRequest.Priority != locationParameter.Priority)
            {
                TrackingService.Priority = locationParameter.Priority;
                changed = true;
            }

            // Removal comes first because it uses the cached PendingIntent. CreateLocationRequest
            // must then run before RequestLocationUpdates, which sends the LocRequest it builds.
            if (changed)
            {
                TrackingService.RemoveLocationUpdates();
                TrackingService.CreateLocationRequest();
                TrackingService.RequestLocationUpdates(context);
            }
        }
        /// <summary>
        /// Merges server-supplied parameters into LocParameters at most once every 30 minutes,
        /// under a lock, then applies the parameters for the current activity. The timestamp is
        /// updated before the list is checked, so a null or empty list still uses up the 30-minute
        /// window.
        /// </summary>
        public static void RefreshLocationParameters(List<LocationParameter> locationParameters)
        {
            lock (_lockRefreshobject)
            {
                if (refreshLocation < DateTime.Now.AddMinutes(-30))
                {
                    refreshLocation = DateTime.Now;
                    if (locationParameters != null && locationParameters.Count > 0)
                    {
                        // On the first load the incoming list itself becomes LocParameters.
                        if ((LocParameters == null) || (LocParameters.Count == 0))
                        {
                            LocParameters = new List<LocationParameter>();
                            LocParameters = locationParameters;
                        }
                        else
                        {
                            // Entries that already exist are updated in place and new activities
                            // are appended; activities missing from the incoming list are kept
                            // unchanged.
                            foreach (var locationParameter in locationParameters)
                            {
                                var actualparam = LocParameters.Where(x => x.Activity == locationParameter.Activity).FirstOrDefault();
                                if (actualparam != null)
                                {
                                    actualparam.DesiredAccuracy = locationParameter.DesiredAccuracy;
                                    actualparam.FastestInterval = locationParameter.FastestInterval;
                                    actualparam.Interval = locationParameter.Interval;
                                    actualparam.IsDefault = locationParameter.IsDefault;
                                    actualparam.MaxDistanceFilter = locationParameter.MaxDistanceFilter;
                                    actualparam.MaxFastestInterval = locationParameter.MaxFastestInterval;
                                    actualparam.MinDistanceFilter = locationParameter.MinDistanceFilter;
                                    actualparam.MinMaxBoundary = locationParameter.MinMaxBoundary;
                                    actualparam.Priority = locationParameter.Priority;
                                    actualparam.MaxWaitTime = locationParameter.MaxWaitTime;
                                    actualparam.MaxInterval = locationParameter.MaxInterval;
                                }
                                else
                                {
                                    LocParameters.Add(locationParameter);
                                }
                            }
                        }

                        // Re-resolves the active entry by activity so that it points into
                        // LocParameters. With nothing active yet, the entry marked IsDefault is
                        // chosen; if none is marked, the result is null and the next call does
                        // nothing.
                        if (Currentparameters != null)
                        {
                            Currentparameters = LocParameters.Where(x => x.Activity == Currentparameters.Activity).FirstOrDefault();
                        }
                        else
                        {
                            Currentparameters = LocParameters.Where(x => x.IsDefault).FirstOrDefault();
                        }

                        ChangeLocationParameterRequest(Currentparameters, null);

                    }
                }
            }
        }
        /// <summary>
        /// The request most recently built by CreateLocationRequest; ChangeLocationParameterRequest
        /// compares against it to decide whether to re-register.
        /// </summary>
        public static LocationRequest LocRequest { get; set; }
        public static long UpdateInterval
        {
            get
            {
                return _updateinterval;
            }
            set
            {
                _updateinterval = value;
            }
        }
        public static long FastestUpdateInterval
        {
            get
            {
                return _fastestupdateinterval;
            }
            set
            {
                _fastestupdateinterval = value;
            }
        }
        public static long MaxWaitTime
        {
            get
            {
                return _maxwaittime;
            }
            set
            {
                _maxwaittime = value;
            }
        }
        public static float SmallestDisplacement
        {
            get
            {
                return _smallestDisplacement;
            }
            set
            {
                _smallestDisplacement = value;
            }
        }
        /// <summary>
        /// Starts at high accuracy until a parameter entry sets it; the IsStationary setter treats
        /// that state as a reason to reapply the still parameters.
        /// </summary>
        public static int Priority { get; set; } = LocationRequest.PriorityHighAccuracy;

        /// <summary>
        /// Marks the service as running and initializes error reporting. On Android 8 and later it
        /// enters the foreground at once. It then creates the fused location client and the
        /// geofencing and activity recognition handlers that OnStartCommand uses. Any exception is
        /// reported and leaves IsServiceRunning false.
        /// </summary>
        public override void OnCreate()
        {
            
            try
            {
                IsServiceRunning = true;
                SentryXamarin.Init(options =>
                {
                    options.Dsn = "https://YOUR_SENTRY_KEY@sentry.io/YOUR_PROJECT_ID";
                    options.Debug = true;
                    options.TracesSampleRate = 1.0;
                    options.AddXamarinFormsIntegration();
                });
                // From Android 8 (O) a service started in the foreground must call StartForeground
                // soon after starting, or the system stops it.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    CreateNotificationForBackground(this);
                }
                _callMessage = false;
                _fusedLocationClient = LocationServices.GetFusedLocationProviderClient(this);
                GeofencingHandling = new GeofencingHandler(this);
                Acr = new ActivityRecognitionHandler(this);

            }
            catch (System.Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "TrackingService", "OnCreate");
                IsServiceRunning = false;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Cleared so other code can tell the service is gone.
            TrackingService.IsServiceRunning = false;
            // StartBeaconService adds this instance again when the service is created anew.
            BeaconMg?.RemoveMonitorNotifier(this);
            BeaconMg?.RemoveRangeNotifier(this);
        }
        /// <summary>
        /// Runs on every start request. It rebuilds the notification on repeat starts and
        /// re-registers location updates using the current static values. It refreshes geofence
        /// zones, starts beacon monitoring, and starts activity recognition and motion sensors when
        /// allowed. Any exception is reported and the service still returns Sticky.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            var line = 0;
            Log.Info(Tag, "Service started");
            try
            {
                if (_callMessage)
                {
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    {
                        CreateNotificationForBackground(this);
                    }
                }
                _callMessage = true;
                if (_fusedLocationClient == null)
                {
                    _fusedLocationClient = LocationServices.GetFusedLocationProviderClient(this);
                }
                // A cached intent means updates were registered before, so they are removed before
                // being registered again with a freshly built request.
                if (_mlocationPendingIntent != null)
                {
                    RemoveLocationUpdates();
                }
                CreateLocationRequest();
                TrackingService.RequestLocationUpdates(this);

                if (GeofencingHandling == null)
                {
                    GeofencingHandling = new GeofencingHandler(this);
                }
                // Runs the geofence refresh on a thread-pool task without awaiting it; the helper
                // reports any exception the task ends with.
                DormeLia.BLL_Track.Helper.LogExceptions(Task.Run(async () => await GeofencingHandling.HandleGeofencingZonesAsync(0,0,this)));
                // StartBeaconService is async void, so this call returns at its first await and
                // the rest of this method continues at once.
                StartBeaconService();
                if (Acr == null)
                {
                    Acr = new ActivityRecognitionHandler(this);
                }
                // The accelerometer handler exists only when the user's GetSensorData flag is set;
                // the later Stop/Start calls check the same flag before using it.
                if (Login.AppUser?.GetSensorData ?? false)
                {
                    _accelerometerHandler = new AccelerometerHandler(this);
                }
                // Below Android 10 (Q) activity recognition needs no runtime permission. From Q it
                // depends on the motion permission check, and without that permission none of the
                // motion features start.
                if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
                {
                    Acr.StartActivityRecognition(this);
                    if (Login.AppUser == null)
                    {
                        TrackingStarter.GetUser();
                    }
                    if (Login.AppUser?.GetSensorData ?? false)
                    {
                        _accelerometerHandler.StopAccelerometerService();
                        _accelerometerHandler.StartAccelerometerService();
                    }
                    SignificantMotionHandler sm = new SignificantMotionHandler();
                    sm.StartSignificantMotionHandler(this);
                    SignificantMotionHandler.SignificantMotionStarted = true;
                    ActivityIsRunning = true;

                }
                else
                {
                    var motionpermission = MotionPermissions.CheckMotionPermission(this);
                    if (motionpermission == LocationStateAndroid.Granted)
                    {
                        Acr.StartActivityRecognition(this);
                        if (Login.AppUser == null)
                        {
                            TrackingStarter.GetUser();
                        }
                        if (Login.AppUser?.GetSensorData ?? false)
                        {
                            _accelerometerHandler.StopAccelerometerService();
                            _accelerometerHandler.StartAccelerometerService();
                        }
                        SignificantMotionHandler sm = new SignificantMotionHandler();
                        sm.StartSignificantMotionHandler(this);
                        SignificantMotionHandler.SignificantMotionStarted = true;
                        ActivityIsRunning = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "TrackingServices", $"OnStartCommand-{line}");
            }
            // Sticky asks the system to recreate the service after it is killed; OnStartCommand
            // then runs again, possibly with a null intent.
            return StartCommandResult.Sticky;

        }
        /// <summary>
        /// Promotes the service to the foreground with a notification whose tap sends a broadcast
        /// to ForegroundNotificationReceiver. Request code 1 keeps that PendingIntent separate from
        /// the location intent, which uses 0.
        /// </summary>
        public void CreateNotificationForBackground(Context context)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                Intent trackingServiceIntent = new Intent(context, typeof(Receiver.ForegroundNotificationReceiver));
                PendingIntent contentIntent = null;
                // Android 12 (S) and later reject a PendingIntent without a mutability flag.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
                {
                    contentIntent = PendingIntent.GetBroadcast(context, 1, trackingServiceIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable);
                }
                else
                {
                    contentIntent = PendingIntent.GetBroadcast(context, 1, trackingServiceIntent, PendingIntentFlags.UpdateCurrent);
                }
                NotificationHelper notificationHelper = new NotificationHelper(context);
                var notification = notificationHelper.BuildNotificationForForegroundService(context, contentIntent);
                StartForeground(SERVICE_RUNNING_NOTIFICATION_ID, notification);
            }
        }

        /// <summary>
        /// Builds a new request from the static interval, fastest interval, priority, maximum wait
        /// and displacement values. It only takes effect once RequestLocationUpdates sends it.
        /// Waiting for an accurate location lets the provider hold back the first fix until it is
        /// precise.
        /// </summary>
        private static void CreateLocationRequest()
        {
            if (Login.AppUser?.Login == LoginState.Offline)
            {
                ErrorHandler.WriteErrorMessage($"Create Location Request", AppMessagetype.Information, "TrackingService", "CreateLocationRequest");
            }
            LocRequest = LocationRequest.Create();
            LocRequest.SetInterval(UpdateInterval);
            LocRequest.SetFastestInterval(FastestUpdateInterval);
            LocRequest.SetPriority(Priority);
            LocRequest.SetMaxWaitTime(MaxWaitTime);
            LocRequest.SetSmallestDisplacement(SmallestDisplacement);
            LocRequest.SetWaitForAccurateLocation(true);
        }
        /// <summary>
        /// Registers LocRequest with the fused client using the cached broadcast intent, creating
        /// that intent on first use. Nothing is sent if the client has not been created yet. A
        /// SecurityException from a revoked permission is logged and not rethrown.
        /// </summary>
        public static void RequestLocationUpdates(Android.Content.Context context)
        {
            if (Login.AppUser?.Login == LoginState.Offline)
            {
                ErrorHandler.WriteErrorMessage($"Requesting location updates", AppMessagetype.Information, "TrackingService", "Requesting location updates");
            }

            Log.Info(Tag, "Requesting location updates");
            try
            {
                if (_fusedLocationClient != null)
                    _fusedLocationClient.RequestLocationUpdates(LocRequest, GetPendingIntent(context));
            }
            catch (Java.Lang.SecurityException ex)
            {
                Log.Error(Tag,"Lost location permission. Could not request updates. " + ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "TrackingService", "RequestLOcationUpdates");
            }
        }
        /// <summary>
        /// Stops updates registered with the cached intent; it does nothing when the fused client
        /// does not exist yet. A SecurityException is logged and not rethrown.
        /// </summary>
        public static void RemoveLocationUpdates()
        {
            if (Login.AppUser?.Login == LoginState.Offline)
            {
                ErrorHandler.WriteErrorMessage("Removing location updates", AppMessagetype.Information, "TrackingService", "RemoveLocationUpdates");
            }

            Log.Info(Tag, "Removing location updates");
            try
            {
                if (_fusedLocationClient != null)
                {
                    _fusedLocationClient.RemoveLocationUpdates(_mlocationPendingIntent);                    
                    return;
                }
            }
            catch (Java.Lang.SecurityException ex)
            {
                Log.Error(Tag, "Lost location permission. Could not remove updates. " + ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "TrackingServices", "RemoveLocationUpdates");
            }
        }

        /// <summary>
        /// Returning null makes the service start-only; clients cannot bind to it.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        /// <summary>
        /// Forwards the fused provider's cached last location, if there is one, to LocationHelper;
        /// no age check is applied to that location. Any exception is reported and swallowed.
        /// </summary>
        public static async Task GetLastLocation()
        {
            try
            {
                if (_fusedLocationClient != null)
                {
                    var location = await _fusedLocationClient.GetLastLocationAsync();
                    if (location != null)
                    {
                        var geoPoint = TrackingService.CreateGeoPoint(location);
                        await LocationHelper.GeoPointUpdate(geoPoint);
                        if (Login.AppUser.Login == LoginState.Offline)
                        {
                            ErrorHandler.WriteErrorMessage($"LastLocation-{geoPoint.GeoDate}-Long:{geoPoint.Longitude}-Lat:{geoPoint.Latitude}", AppMessagetype.Debug, "TrackingService", "GetLastLocation");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "TrackingService", "GetLastLocation");
            }
        }
        /// <summary>
        /// Requests one fix and hands the result to OnSuccessListener. The flags set here are
        /// cleared only by that listener, so a skipped request leaves them armed for the next fix.
        /// Priority is high accuracy unless useCurrentPriority is true. Example: a vehicle switch
        /// 40 seconds after the last geopoint sends nothing, while a still switch always sends.
        /// </summary>
        public static void GetCurrentLocation(bool setGeofenceStill, bool checkDistance, bool useCurrentPriority = false)
        {
            try
            {
                if (setGeofenceStill)
                {
                    TrackingService.setStill = true;
                }
                var priority = LocationRequest.PriorityHighAccuracy;
                if (useCurrentPriority)
                {
                    priority = Priority;
                }
                if (checkDistance)
                {
                    TrackingService._checkDistance = true;
                }
                if (_fusedLocationClient != null)
                {
                    if (Receiver.LocationUpdatesBroadcastReceiver.LastGeopoint < DateTime.Now.AddSeconds(-60) || setGeofenceStill)
                    {
                        // The null cancellation token means the one-shot request cannot be
                        // cancelled from here.
                        var update = _fusedLocationClient.GetCurrentLocation(priority, null);
                        update.AddOnSuccessListener(new OnSuccessListener());
                    }
                }
            }
            catch (System.Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }

        /// <summary>
        /// Maps an Android Location to a GeoPoint tagged with the logged-in user's id, or 0 if
        /// there is none. The device id is the user's device id or, if missing,
        /// Helper.GetDeviceId(). Location.Time is epoch milliseconds and is converted by
        /// FromUnixTime, and Bearing becomes Course.
        /// </summary>
        private static IGeoPoint CreateGeoPoint(Location loc)
        {
            var geoP = new GeoPoint { UserId = Login.AppUser?.Id ?? 0, DeviceId = (Login.AppUser?.UserDevice?.DeviceId)??DormeLia.BLL_Track.Helper.GetDeviceId() };

            geoP.Longitude = loc.Longitude;
            geoP.Latitude = loc.Latitude;
            geoP.GeoDate = Helper.FromUnixTime(loc.Time);
            geoP.HorizontalAccuracy = loc.Accuracy;
            geoP.Speed = loc.Speed;
            geoP.Altitude = loc.Altitude;
            geoP.Course = loc.Bearing;
            geoP.InputSource = GeoSource.Android;
            return geoP;
        }

        #region BeaconService
        /// <summary>
        /// The app-wide BeaconManager, set by StartBeaconService; CheckIfRegionsChanged does
        /// nothing while it is null.
        /// </summary>
        public static BeaconManager BeaconMg { get; set; }
        /// <summary>
        /// BeaconScanningRegions limits how many UUID regions are monitored. BackgroundScan and
        /// BackgroundBreak are the manager's background scan and pause periods. FetchTime, doubled
        /// and taken as seconds, is the ranging wait used on region entry. All four are filled by
        /// RefreshConfigvalues.
        /// </summary>
        public static int BeaconScanningRegions {get; set;}
        public static int BackgroundScan { get; set; }
        public static int BackgroundBreak { get; set; }
        public static int FetchTime { get; set; }
        /// <summary>
        /// Ranged beacons per region, keyed by the string form of Region.Id1;
        /// DidRangeBeaconsInRegion fills it and FetchBeaconsInRegion drains it, both under
        /// _lockobject.
        /// </summary>
        Dictionary<string, ICollection<Beacon>> _rangedBeacons = new Dictionary<string, ICollection<Beacon>>();
        private object _lockobject = new object();
        
        /// <summary>
        /// Makes sure the database and user are available, configures the shared BeaconManager and
        /// registers this instance for monitor and range callbacks. It then replaces all monitored
        /// regions with the nearest ones, since 0.0 coordinates are passed with restartAllRegions
        /// true. The user is loaded synchronously on a thread-pool task when missing.
        /// </summary>
        async void StartBeaconService()
        {
            TrackingStarter.CheckDb();
            if (Login.AppUser == null)
            {
                Login.AppUser = Task.Run(async () => await DbHandler.GetUserAsync()).Result;
            }
            BeaconMg = BeaconManager.GetInstanceForApplication(this);
            SetConfig(BeaconMg);
            BeaconMg.AddMonitorNotifier(this);
            BeaconMg.AddRangeNotifier(this);
            await CalculateCurrentBeacons(0.0, 0.0, BeaconScanningRegions, BeaconMg, true);
        }        

        /// <summary>
        /// Adds the iBeacon-style parser layout and applies the background scan and pause periods.
        /// Scheduled scan jobs are turned off and region state persistence is turned on, so
        /// enter/exit state survives restarts of the monitoring process.
        /// </summary>
        private BeaconManager SetConfig(BeaconManager bm)
        {
            var beaconparser = new BeaconParser().SetBeaconLayout("m:2-3=0215,i:4-19,i:20-21,i:22-23,p:24-24");
            bm.BeaconParsers.Add(beaconparser);

            bm.BackgroundScanPeriod = BackgroundScan;
            bm.BackgroundBetweenScanPeriod = BackgroundBreak;
            bm.SetEnableScheduledScanJobs(false);
            bm.RegionStatePersistenceEnabled = true;
            if (Login.AppUser?.ShowAdminMessage ?? false)
            {
                ErrorHandler.WriteErrorMessage($"Set Config", AppMessagetype.Information, "TrackingService", "OnCreate");
            }
            return bm;
        }

        /// <summary>
        /// Busy flag that lets only one CalculateCurrentBeacons run at a time.
        /// </summary>
        public static bool CurrentlyCalculating {get; set;}
        private static object _lockCalculateobject = new object();

        /// <summary>
        /// Picks the nearest beacon UUIDs and brings monitoring in line with them. The lock makes
        /// test-and-set atomic, so a concurrent call returns at once instead of waiting. Regions
        /// are grouped by Uuid, ordered by their nearest member's Distance, and the first take
        /// groups are kept. Example: A(uuid1, 120), B(uuid1, 40), C(uuid2, 80) with take 1 keeps
        /// uuid1 only. The line variable records the last completed step for the error log.
        /// </summary>
        static async Task CalculateCurrentBeacons(double latitude, double longitude, int take, BeaconManager beaconMg, bool restartAllRegions)
        {
            var line = 0;
            var calculating = false;
            try
            {
                lock (_lockCalculateobject)
                {
                    if (!CurrentlyCalculating)
                        CurrentlyCalculating = calculating = true;
                }
                if (calculating)
                {
                    TrackingStarter.CheckDb();
                    if (Login.AppUser == null)
                    {
                        TrackingStarter.GetUser();
                    }
                    line = 2;
                    IList<BeaconRegion> regions = await BeaconHelper.CreateBeaconRegionListAsync(latitude, longitude);
                    line = 3;
                    // With no candidate regions, monitoring stays as it is; the finally block
                    // still clears the busy flag.
                    if (regions == null || regions.Count == 0)
                    {
                        return;
                    }

                    // Each region uses the lowercased UUID as its unique id and null for Id2 and
                    // Id3, so it matches any major and minor under that UUID.
                    List<Region> BeaconListForMonitoring = regions.GroupBy(bregion => new { Id = bregion.Uuid, UUID = bregion.Uuid })
                        .OrderBy(gcs => gcs.Min(r => r.Distance))
                        .Select(gcs => new Region(gcs.Key.Id.ToLower(), Identifier.Parse(gcs.Key.UUID), null, null))
                        .Take(take).ToList();
                    line = 4;
                    // An empty keep-list stops every monitored region before the chosen ones are
                    // started. Otherwise only regions that dropped out are stopped.
                    if (restartAllRegions)
                    {
                        RemoveRegionFromMonitoring(beaconMg, new List<Region>());
                    }
                    else
                    {
                        RemoveRegionFromMonitoring(beaconMg, BeaconListForMonitoring);
                    }
                    line = 5;
                    AddRegionToMonitoring(beaconMg, BeaconListForMonitoring);

                }
            }
            catch (System.Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "BeaconService", $"CalculateCurrentBeacons-{line}");
            }
            finally
            {
                // Only the call that set the busy flag clears it; a skipped call leaves it set.
                if (calculating)
                    CurrentlyCalculating = false;
            }
        }

        /// <summary>
        /// Stops every monitored region whose UniqueId is not in the keep list; an empty keep list
        /// stops them all.
        /// </summary>
        static void RemoveRegionFromMonitoring(BeaconManager beaconMg, List<Region> regions)
        {
            List<Region> regionsOld = beaconMg.MonitoredRegions.ToList<Region>();
            if (regionsOld.Count > 0)
            {
                List<Region> remItem = regionsOld.Where(reg => !regions.Any(f => f.UniqueId == reg.UniqueId)).ToList<Region>();
                foreach (Region r in remItem)
                {
                    beaconMg.StopMonitoring(r);
                }
            }
         }
        /// <summary>
        /// Starts only regions whose UniqueId is not already monitored, so repeated calls do not
        /// start a region twice.
        /// </summary>
        static void AddRegionToMonitoring(BeaconManager beaconMg, List<Region> regions)
        {
            List<Region> regionsOld = beaconMg.MonitoredRegions.ToList<Region>();
            List<Region> addItem = regions.Where(reg => regionsOld.All(f => f.UniqueId != reg.UniqueId)).ToList<Region>();

            foreach (Region r in addItem)
            {
                beaconMg.StartMonitoring(r);               
            }
        }
        public void DidDetermineStateForRegion(int state, Region region)
        {
           
        }

        /// <summary>
        /// Async void monitor callback. A region with Id3 set already names a single beacon and is
        /// passed on directly. A UUID-only region is ranged first so that the handler gets the
        /// concrete beacons, and the region itself is the fallback if ranging finds none or fails.
        /// </summary>
        public async void DidEnterRegion(Region region)
        {
            if (region.Id3 != null)
            {
                BeaconHandler.DidEnterRegion(region);                
            }
            else
            {
                var beacons = await FetchBeaconsInRegion(region);
                if (beacons != null && beacons.Count > 0)
                {
                    BeaconHandler.DidEnterRegion(beacons);
                }
                else
                {
                    BeaconHandler.DidEnterRegion(region);
                }
            }
        }

        /// <summary>
        /// Forwards every exit to BeaconHandler without ranging.
        /// </summary>
        public void DidExitRegion(Region region)
        {
            BeaconHandler.DidExitRegion(region);            
        }
        /// <summary>
        /// Copies the beacon settings from the logged-in user; any field that is null keeps its
        /// previous value, and nothing changes when there is no user.
        /// </summary>
        static void RefreshConfigvalues()
        {
            if (DormeLia.BLL_Track.Login.AppUser != null)
            {
                if (DormeLia.BLL_Track.Login.AppUser.FetchIntervall != null)
                {
                    if (DormeLia.BLL_Track.Login.AppUser.FetchIntervall != null)
                    {
                        FetchTime = (int)DormeLia.BLL_Track.Login.AppUser.FetchIntervall;
                    }
                }
                if (DormeLia.BLL_Track.Login.AppUser.BeaconZones != null)
                {
                    BeaconScanningRegions = DormeLia.BLL_Track.Login.AppUser.BeaconZones.Value;
                }
                if (DormeLia.BLL_Track.Login.AppUser.BackgroundBreak != null)
                {
                    if (DormeLia.BLL_Track.Login.AppUser.BackgroundBreak != null)
                    {
                        BackgroundBreak = (int)DormeLia.BLL_Track.Login.AppUser.BackgroundBreak;
                    }
                }
                if (DormeLia.BLL_Track.Login.AppUser.BackgroundScan != null)
                {
                    if (DormeLia.BLL_Track.Login.AppUser.BackgroundScan != null)
                    {
                        BackgroundScan = (int)DormeLia.BLL_Track.Login.AppUser.BackgroundScan;
                    }
                }
            }
        }
        /// <summary>
        /// Refreshes config values, recalculates the monitored regions for the given position and
        /// pushes changed scan periods to the running manager. It returns false when the beacon
        /// service has not started or an exception occurs. Otherwise it returns true, even if the
        /// calculation was skipped because another one was busy.
        /// </summary>
        public static async Task<bool> CheckIfRegionsChanged(double latitude, double longitude,Context context)
        {
            try
            {
                RefreshConfigvalues();
                if(BeaconMg == null)
                {
                    return false;
                }
                await CalculateCurrentBeacons(latitude, longitude, BeaconScanningRegions, BeaconMg, false);
                // New periods take effect only after UpdateScanPeriods, so it is called only when
                // one of them differs.
                if (BeaconMg.BackgroundScanPeriod != BackgroundScan || BeaconMg.BackgroundBetweenScanPeriod != BackgroundBreak)
                {
                    BeaconMg.BackgroundScanPeriod = BackgroundScan;
                    BeaconMg.BackgroundBetweenScanPeriod = BackgroundBreak;
                    BeaconMg.UpdateScanPeriods();
                }
                return true;
            }
            catch(System.Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ex.Message, AppMessagetype.Error, "BeaconService", $"CheckIfRegionsChanged");
                return false;
            }
        }

        /// <summary>
        /// Ranges the region for FetchTime*2 seconds and returns the beacons
        /// DidRangeBeaconsInRegion collected for its Id1. It returns null when none were collected
        /// or an exception occurs.
        /// </summary>
        private async Task<List<Beacon>> FetchBeaconsInRegion(Region region)
        {
            try
            {
                BeaconMg.StartRangingBeacons(region);
                // Example: FetchTime 5 waits (5*2)*1000 = 10,000 ms; FetchTime 0 stops ranging at
                // once.
                await Task.Delay((FetchTime*2) * 1000);
                BeaconMg.StopRangingBeacons(region);
                // Same key format as DidRangeBeaconsInRegion uses when storing.
                var regionid = region.Id1.ToString();
                ICollection<Beacon> rangedBeacons;
                // Entries are taken out once read, so each fetch only sees beacons gathered since
                // the previous fetch. The ranging callbacks write under the same lock.
                lock (_lockobject)
                {
                    if (_rangedBeacons.TryGetValue(regionid, out rangedBeacons))
                    {
                        var rangedBeaconsList = rangedBeacons.ToList();
                        _rangedBeacons.Remove(regionid);
                        return rangedBeaconsList;
                    }
                }
            }
            catch (System.Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "TrackingService", "FetchBeaconsInRegion");
            }
            return null;
        }
        /// <summary>
        /// Range callback that merges beacons per region. The first callback for a region stores
        /// the incoming collection itself, and later callbacks add only beacons whose Id1, Id2 and
        /// Id3 strings differ from every stored one.
        /// </summary>
        public void DidRangeBeaconsInRegion(ICollection<Beacon> beacons, Region region)
        {
            lock (_lockobject)
            {
                ICollection<Beacon> rangedBeacons;
                if (_rangedBeacons.TryGetValue(region.Id1.ToString(), out rangedBeacons))
                {
                    foreach (var item in beacons)
                    {
                        if (rangedBeacons.Where(x => 
                            x.Id1.ToString()== item.Id1.ToString() 
                            && x.Id2.ToString() == item.Id2.ToString() 
                            && x.Id3.ToString() == item.Id3.ToString()).FirstOrDefault() == null)
                        {
                            rangedBeacons.Add(item);
                        }
                    }
                    _rangedBeacons[region.Id1.ToString()] = rangedBeacons;
                }
                else
                {
                   _rangedBeacons[region.Id1.ToString()] =  beacons;
                }
            }
        }
        #endregion

        public void OnSuccess(Java.Lang.Object result)
        {
        }

        /// <summary>
        /// Receives the result of a one-shot GetCurrentLocation request. It forwards the fix,
        /// updates the receiver's last position and time, and handles the setStill and
        /// _checkDistance flags. Exceptions are reported and swallowed, since an async void
        /// callback has no caller to catch them.
        /// </summary>
        public class OnSuccessListener : Java.Lang.Object, Android.Gms.Tasks.IOnSuccessListener
        {
            public async void OnSuccess(Java.Lang.Object result)
            {
                try
                {
                    // The previous position and its age are read before they are overwritten
                    // below; the distance check needs the old values.
                    double lastLat = DormeLia.BLL_Android.Receiver.LocationUpdatesBroadcastReceiver._lastLatitude;
                    double lastLong = DormeLia.BLL_Android.Receiver.LocationUpdatesBroadcastReceiver._lastLongitude;
                    double lastUpdate = DateTime.Now.Subtract(DormeLia.BLL_Android.Receiver.LocationUpdatesBroadcastReceiver.LastGeopoint).TotalSeconds;
                    // The task result is null when no fix was available, and then nothing happens.
                    var location = result as Location;
                    if (location != null)
                    {
                        IGeoPoint geoP = CreateGeoPoint(location);
                        if(geoP != null)
                        {
                            await LocationHelper.GeoPointUpdate(geoP);
                            // Updating LastGeopoint also restarts the 60-second window that
                            // GetCurrentLocation checks.
                            DormeLia.BLL_Android.Receiver.LocationUpdatesBroadcastReceiver.LastGeopoint = DateTime.Now;
                            DormeLia.BLL_Android.Receiver.LocationUpdatesBroadcastReceiver._lastLatitude = geoP.Latitude.Value;
                            DormeLia.BLL_Android.Receiver.LocationUpdatesBroadcastReceiver._lastLongitude = geoP.Longitude.Value;
                            // Helper zones are placed only once per armed setStill, at the first
                            // fix that has both coordinates.
                            if (TrackingService.setStill)
                            {
                                if (geoP.Longitude != null && geoP.Latitude != null)
                                {
                                    TrackingService.setStill = false;
                                    TrackingService.GeofencingHandling.AddHelperZones(geoP.Latitude.Value,
                                        geoP.Longitude.Value, TrackingStarter.ApplicationContex);
                                    if (DormeLia.BLL_Track.Login.AppUser.Login == LoginState.Offline)
                                    {
                                        ErrorHandler.WriteErrorMessage($"CurrentLocation-{geoP.GeoDate}-Long:{geoP.Longitude}-Lat:{geoP.Latitude} - Set Geofencing Zone", AppMessagetype.Debug, "TrackingService", "GetCurrentLocation");
                                    }
                                }
                            }
                            else
                            {
                                if (DormeLia.BLL_Track.Login.AppUser.Login == LoginState.Offline)
                                {
                                    ErrorHandler.WriteErrorMessage($"CurrentLocation-{geoP.GeoDate}-Long:{geoP.Longitude}-Lat:{geoP.Latitude}", AppMessagetype.Debug, "TrackingService", "GetCurrentLocation");
                                }
                            }


                            // The check runs only if the previous fix was more than 300 seconds
                            // old. Example: 400 seconds runs it and disarms the flag; 120 seconds
                            // leaves the flag armed for a later fix.
                            if (TrackingService._checkDistance)
                            {
                                if (lastUpdate > 300)
                                {
                                    TrackingService._checkDistance = false;
                                    // If the device moved less than 100 since the previous fix and
                                    // still mode is active, the still entry is applied again. With
                                    // null speed it re-registers updates only if the entry now
                                    // differs from LocRequest.
                                    if (DormeLia.BLL_Track.Haversine.Calculate(lastLat, lastLong, DormeLia.BLL_Android.Receiver.LocationUpdatesBroadcastReceiver._lastLatitude, DormeLia.BLL_Android.Receiver.LocationUpdatesBroadcastReceiver._lastLongitude) < 100)
                                    {
                                        if (TrackingService.Currentparameters != null && TrackingService.Currentparameters.Activity == DormeLia.Common.ActivityType.IcStill)
                                        {
                                            var locationParameter = TrackingService.LocParameters.Where(x => x.Activity == DormeLia.Common.ActivityType.IcStill).FirstOrDefault();
                                            TrackingService.ChangeLocationParameterRequest(locationParameter, null);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    SentrySdk.CaptureException(ex);
                }
            }
        }
    }
}
