using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.OS;
using DormeLia.BLL_Android.Receiver;
using DormeLia.BLL_Track;
using DormeLia.Common.Model;
using Sentry;

namespace DormeLia.BLL_Android
{
    /// <summary>
    /// Keeps Play Services geofences for the study zones nearest to the user, plus a helper zone
    /// around a still position. Crossings arrive at GeofenceBroadcastReceiver.
    /// </summary>
    public class GeofencingHandler
    {
        /// <summary>
        /// Request ids starting with this prefix are helper zones, not study zones.
        /// </summary>
        public const string HelperZonePrefix = "helper-";
        private const float HelperZoneRadius = 100;
        private const float DefaultZoneRadius = 100;
        private const int GeofenceReceiverId = 2;

        private readonly GeofencingClient _geofencingClient;
        private List<string> _zoneIds = new List<string>();

        public GeofencingHandler(Context context)
        {
            _geofencingClient = LocationServices.GetGeofencingClient(context);
        }

        private static PendingIntent GetPendingIntent(Context context)
        {
            Intent intent = new Intent(context, typeof(GeofenceBroadcastReceiver));
            // Mutable, because Play Services adds the geofencing event to the intent.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                return PendingIntent.GetBroadcast(context, GeofenceReceiverId, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable);
            }
            return PendingIntent.GetBroadcast(context, GeofenceReceiverId, intent, PendingIntentFlags.UpdateCurrent);
        }

        /// <summary>
        /// Sets fences for the AppUser.GeofenceZones zones nearest to the position and removes the
        /// fences of zones that are no longer among them. The region's DesiredAccuracy is the
        /// radius in metres.
        /// </summary>
        public async Task HandleGeofencingZonesAsync(double latitude, double longitude, Context context)
        {
            try
            {
                TrackingStarter.CheckDb();
                if (Login.AppUser == null)
                {
                    TrackingStarter.GetUser();
                }
                var regions = await LocationHelper.CreateGeoRegionListAsync(latitude, longitude, Login.AppUser?.GeofenceZones ?? 0);
                if (regions == null)
                {
                    return;
                }

                var fences = regions.Where(x => x.Latitude != null && x.Longitude != null)
                    .Select(x => new GeofenceBuilder()
                        .SetRequestId(x.Identifier ?? x.Id.ToString())
                        .SetCircularRegion(x.Latitude.Value, x.Longitude.Value, (float)(x.DesiredAccuracy ?? DefaultZoneRadius))
                        .SetExpirationDuration(Geofence.NeverExpire)
                        .SetTransitionTypes(Geofence.GeofenceTransitionEnter | Geofence.GeofenceTransitionExit)
                        .Build())
                    .ToList();

                var ids = fences.Select(x => x.RequestId).ToList();
                var removed = _zoneIds.Where(x => !ids.Contains(x)).ToList();
                if (removed.Count > 0)
                {
                    _geofencingClient.RemoveGeofences(removed);
                }
                // Fences already set stay as they are, since setting one again would report its
                // entry again; all are set anew when a zone changed on the server.
                var added = LocationHelper.ValueChanged ? fences : fences.Where(x => !_zoneIds.Contains(x.RequestId)).ToList();
                LocationHelper.ValueChanged = false;
                _zoneIds = ids;

                if (added.Count > 0)
                {
                    var request = new GeofencingRequest.Builder()
                        .SetInitialTrigger(GeofencingRequest.InitialTriggerEnter)
                        .AddGeofences(added)
                        .Build();
                    _geofencingClient.AddGeofences(request, GetPendingIntent(context));
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "GeofencingHandler", "HandleGeofencingZonesAsync");
            }
        }

        /// <summary>
        /// Sets a helper zone around a still position; leaving it means the user moves again. A new
        /// helper zone replaces the previous one, since both use the same request id.
        /// </summary>
        public void AddHelperZones(double latitude, double longitude, Context context)
        {
            try
            {
                var fence = new GeofenceBuilder()
                    .SetRequestId(HelperZonePrefix + "still")
                    .SetCircularRegion(latitude, longitude, HelperZoneRadius)
                    .SetExpirationDuration(Geofence.NeverExpire)
                    .SetTransitionTypes(Geofence.GeofenceTransitionExit)
                    .Build();
                var request = new GeofencingRequest.Builder()
                    .AddGeofences(new List<IGeofence> { fence })
                    .Build();
                _geofencingClient.AddGeofences(request, GetPendingIntent(context));
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "GeofencingHandler", "AddHelperZones");
            }
        }
    }
}
