using System;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.Common.Model;
using Sentry;

namespace DormeLia.BLL_Android.Receiver
{
    /// <summary>
    /// Receives geofence crossings from Play Services. A study zone crossing becomes a
    /// GeofencePing; leaving the helper zone asks for a new fix, since the user moves again.
    /// </summary>
    [BroadcastReceiver(Exported = false)]
    public class GeofenceBroadcastReceiver : BroadcastReceiver
    {
        public override async void OnReceive(Context context, Intent intent)
        {
            try
            {
                var geofencingEvent = GeofencingEvent.FromIntent(intent);
                if (geofencingEvent == null || geofencingEvent.HasError)
                {
                    return;
                }
                TrackingStarter.CheckDb();
                if (Login.AppUser == null || Login.AppUser.Id == 0)
                    TrackingStarter.GetUser();

                bool enter = geofencingEvent.GeofenceTransition == Geofence.GeofenceTransitionEnter;
                var location = geofencingEvent.TriggeringLocation;
                foreach (var geofence in geofencingEvent.TriggeringGeofences)
                {
                    if (geofence.RequestId.StartsWith(GeofencingHandler.HelperZonePrefix))
                    {
                        if (!enter)
                            TrackingService.GetCurrentLocation(false, false);
                        continue;
                    }

                    var region = await DbHandler.GetGeoRegionAsync(geofence.RequestId);
                    var ping = new GeofencePing
                    {
                        UserId = Login.AppUser?.Id ?? 0,
                        DeviceId = Login.AppUser?.UserDevice?.DeviceId ?? DormeLia.BLL_Track.Helper.GetDeviceId(),
                        Identifier = geofence.RequestId,
                        Type = enter ? GeofenceType.Enter : GeofenceType.Exit,
                        PingDate = location != null ? Helper.FromUnixTime(location.Time) : DateTime.Now,
                        Latitude = location?.Latitude,
                        Longitude = location?.Longitude,
                        Accuracy = location?.Accuracy,
                        GeofenceId = region?.Id
                    };
                    await LocationHelper.GeofenceEnterExit(ping, null);
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "GeofenceBroadcastReceiver", "OnReceive");
            }
        }
    }
}
