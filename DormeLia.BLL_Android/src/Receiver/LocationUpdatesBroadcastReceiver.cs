/*
 * Receives batches of fused location fixes, turns each into a geo point, records it and then
 * triggers a data upload. Fixes are processed oldest first. For each one the speed is converted
 * and the point is passed to LocationHelper. While the user is idle or no activity is known, a
 * jump from the previous fix switches tracking to the InVehicle parameters. The static
 * last-coordinate fields carry the previous fix across broadcasts, and the shared last positions
 * in TrackingStarter and BeaconHelper end on the newest fix with usable accuracy.
 */
using Android.App;
using Android.Content;
using Android.Gms.Location;
using DormeLia.BLL_Track;
using DormeLia.Common;
using DormeLia.Common.Interface;
using DormeLia.Common.Model;
using Sentry;
using System;
using System.Linq;

namespace DormeLia.BLL_Android.Receiver
{
    [BroadcastReceiver(Exported = false)]
    [IntentFilter(new[] { ActionProcessUpdates })]
    public class LocationUpdatesBroadcastReceiver : BroadcastReceiver
    {
        public const string ActionProcessUpdates = "com.google.android.gms.location.backgroundlocationupdates.action.PROCESS_UPDATES";

        private static readonly string Tag = "LUBroadcastReceiver";
        // -1 marks that no previous fix is stored yet, and the jump check below is skipped while
        // the latitude still holds it. These are static so the value survives between broadcasts,
        // each of which may get a new receiver instance.
        public static double _lastLongitude = -1;
        public static double _lastLatitude = -1;
        // Set to the current time on each broadcast that carries a location result.
        // TrackingScheduler requests a fresh location when this is more than 15 minutes old, and
        // MinValue means no result has arrived since the process started.
        public static DateTime LastGeopoint { get; set; } = DateTime.MinValue;
        public static DateTime? LastZoneChange { get; set; }
        // The method is async void, so Android treats the broadcast as handled at the first await.
        // Any exception in the whole sequence, including the upload, ends in the catch, which
        // reports it to Sentry and the error log.
        public override async void OnReceive(Context context, Intent intent)
        {
            try
            {
                TrackingStarter.ApplicationContex = context;
                if (intent != null)
                {
                    var result = LocationResult.ExtractResult(intent);
                    if (result != null)
                    {
                        TrackingStarter.CheckDb();
                        // The user is loaded only when it is missing or has Id 0; if it stays
                        // missing, CreateGeoPoint stores UserId 0.
                        if (Login.AppUser == null || Login.AppUser.Id == 0)
                            TrackingStarter.GetUser();
                        bool first = true;
                        var points = result.Locations.OrderBy(x => x.Time);
                        // Interval, displacement and priority are read from the active request
                        // only for the debug message below. With no request they stay at the
                        // service default interval, 0 and -1.
                        long cinterval = TrackingService.UpdateInterval;
                        float smallestDisplacement = TrackingService.LocRequest?.SmallestDisplacement ?? 0;
                        int power = -1;
                        if (TrackingService.LocRequest != null)
                        {
                            cinterval = TrackingService.LocRequest.Interval;
                            smallestDisplacement = TrackingService.LocRequest.SmallestDisplacement;
                            power = TrackingService.LocRequest.Priority;
                        }

                        LastGeopoint = DateTime.Now;
                        double? speed = null;
                        foreach (var loc in points)
                        {
                            if (loc.HasSpeed)
                                loc.Speed = (loc.Speed * 60 * 60) / 1000;

                            IGeoPoint geoP = CreateGeoPoint(loc);
                            // Awaited one by one so points reach LocationHelper in time order.
                            await LocationHelper.GeoPointUpdate(geoP);
                            //Zonenwechsel Abfrage, ist ein guter Indikator für Fahrt im Zug
                            if (TrackingService.Currentparameters == null || TrackingService.Currentparameters.Activity == ActivityType.Still)
                            {
                                if (TrackingService.LocParameters != null)
                                {
                                    // While idle, a jump of more than 100 between consecutive
                                    // fixes switches to the InVehicle parameters; a missing
                                    // coordinate counts as 0. The first fix has nothing to compare.
                                    if (_lastLatitude != -1 && Haversine.Calculate(_lastLatitude, _lastLongitude, geoP?.Latitude ?? 0, geoP?.Longitude ?? 0) > 100)
                                    {
                                        // Logged only while no fix in this batch has yet had
                                        // accuracy under 500.
                                        if (first)
                                            ErrorHandler.WriteErrorMessage($"New Point -- Time: {Helper.FromUnixTime(loc.Time)};{loc.Latitude};{loc.Longitude};{_lastLatitude};{_lastLongitude};SmallestDisplacement:{smallestDisplacement};Interval:{cinterval};Speed:{speed ?? -1};Power:{power}", AppMessagetype.Debug, "LocationUpdatesBoradcastReceiver", "OnReceive");
                                        _lastLatitude = geoP?.Latitude ?? 0;
                                        _lastLongitude = geoP?.Longitude ?? 0;
                                        // If no InVehicle entry exists, FirstOrDefault passes
                                        // null.
                                        TrackingService.ChangeLocationParameterRequest(TrackingService.LocParameters.Where(x => x.Activity == ActivityType.InVehicle).FirstOrDefault(), speed);
                                    }
                                }
                            }
                            // Runs after the jump check so that check compares against the
                            // previous fix. Every fix updates these regardless of accuracy, and a
                            // missing coordinate leaves the old value.
                            if (geoP.Latitude.HasValue)
                                _lastLatitude = geoP.Latitude.Value;
                            if (geoP.Longitude.HasValue)
                                _lastLongitude = geoP.Longitude.Value;

                            // Each fix with accuracy under 500 updates the shared last positions,
                            // so they end on the newest accurate fix and imprecise ones are skipped.
                            if (loc.HasAccuracy && loc.Accuracy < 500)
                            {
                                first = false;
                                TrackingStarter.LastLatitude = loc.Latitude;
                                TrackingStarter.LastLongitude = loc.Longitude;
                                BeaconHelper.LastGeoPointLatitude = loc.Latitude;
                                BeaconHelper.LastGeoPointLongitude = loc.Longitude;
                                BeaconHelper.LastGeoPointDateTime = Helper.FromUnixTime(loc.Time);
                            }
                        }

                    }
                }
                // Runs after every broadcast, even one with no intent or no location result, and
                // unlike the power receiver it passes false.
                await DataUploadHandlerAndroid.DataUploadAndroid(false);

            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(e), AppMessagetype.Error, "LocationUpdatesBroadcastReceiver", "OnReceive");
            }

        }

        // A missing user falls back to UserId 0 and to the device id from the helper. The time
        // comes from the fix's Unix timestamp.
        private IGeoPoint CreateGeoPoint(global::Android.Locations.Location loc)
        {
            return new GeoPoint()
            {
                UserId = Login.AppUser?.Id ?? 0,
                DeviceId = Login.AppUser?.UserDevice?.DeviceId ?? DormeLia.BLL_Track.Helper.GetDeviceId(),
                Longitude = loc.Longitude,
                Latitude = loc.Latitude,
                GeoDate = Helper.FromUnixTime(loc.Time),
                HorizontalAccuracy = loc.Accuracy,
                Altitude = loc.Altitude,
                Course = loc.Bearing,
                InputSource = GeoSource.Android,
                Speed = loc.Speed
            };
        }
    }
}
