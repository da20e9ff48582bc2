using DormeLia.Common;
using DormeLia.Common.Interface;
using DormeLia.Common.Model;
using Sentry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DormeLia.BLL_Track
{
    /// <summary>
    /// Static class for handling location related functions and management
    /// </summary>
    public static class LocationHelper
    {
        /// <summary>
        /// Allows one refresh at a time, so the delete, insert and update steps of two callers do
        /// not interleave.
        /// </summary>
        private static readonly SemaphoreSlim DbSemaphore = new SemaphoreSlim(1);

        /// <summary>
        /// GEt closest Georegions
        /// </summary>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        /// <param name="take"></param>
        /// <returns></returns>
        public static async Task<IList<GeoRegion>> CreateGeoRegionListAsync(double latitude, double longitude, int take)
        {
            try
            {
                var geoRegions = await DbHandler.GetGeoRegionsAsync();
                if (geoRegions == null)
                    return null;

                foreach (var geoRegion in geoRegions)
                {
                    if (geoRegion.Longitude != null && geoRegion.Latitude != null)
                    {
                        geoRegion.Distance = Haversine.Calculate(latitude, longitude, geoRegion.Latitude.Value, geoRegion.Longitude.Value);
                    }
                    else
                    {
                        // Regions without coordinates get a 9999 km distance so they sort after
                        // any real point; Earth distances never exceed about 20,000 km, but 9999
                        // is above most distances that matter here.
                        geoRegion.Distance = 9999;
                    }
                }

                // When take exceeds the number of regions, all of them are returned; a value of
                // zero or less returns an empty list.
                return geoRegions.OrderBy(x => x.Distance).Take(take).ToList();
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "LocationHandler", "CreateGeoRegionListAsync");
                return null;
            }
        }

        /// <summary>
        /// Refresh Geoggenes in db
        /// </summary>
        /// <param name="geoRegions"></param>
        /// <returns></returns>
        public static async Task RefreshDbGeofencingZones(List<GeoRegion> geoRegions)
        {
            //Ensure that the list are not null or empty - do not want to delete all
            try
            {
                // Waited inside try, so if the wait itself threw, finally would release a slot
                // that was never taken.
                await DbSemaphore.WaitAsync();

                // An empty or null server list is ignored, so a failed download never wipes all
                // stored regions.
                if (geoRegions != null && geoRegions.Count > 0)
                {
                    //Get current geoRegions in DB
                    List<GeoRegion> dblist = await DbHandler.GetGeoRegionsAsync();

                    //Ensure that dblist are not null
                    if (dblist == null || dblist.Count == 0)
                        dblist = new List<GeoRegion>();

                    //Handle Deleted geofences
                    await RemoveGeofencingZonesFromDbAsync(geoRegions, dblist);

                    //Handle New geofence
                    await InsertGeofencingZonesToDbAsync(geoRegions, dblist);

                    //Update Geofence when details have changed but not the id
                    await UpdateGeofencingZonesInDbAsync(geoRegions, dblist);
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "LocationHelper", "RefreshDBGeofencingZones");
            }
            finally
            {
               DbSemaphore.Release();
            }
        }
        private static async Task RemoveGeofencingZonesFromDbAsync(List<GeoRegion> igeoregions, List<GeoRegion> dblist)
        {
            //Handle geofences that have been removed from server
            //Delete from db

            var deleteList = dblist
                .Where(reg => igeoregions.All(f => f.Id != reg.Id))
                .Select(reg => reg.Id).ToList();

            foreach (int deletergion in deleteList)
            {
                await DbHandler.DeleteGeoRegion(deletergion);
            }
        }
        private static async Task InsertGeofencingZonesToDbAsync(List<GeoRegion> igeoregions, List<GeoRegion> dblist)
        {
            //Handle New Geofence Gets

            List<GeoRegion> insertList = igeoregions.Where(region => dblist.All(f => f.Id != region.Id))
                .ToList();

            foreach (GeoRegion inregion in insertList)
            {
                //Set identifier
                inregion.Identifier = inregion.Id.ToString();
                //Update DB
                await DbHandler.InsertOrReplaceAsync(inregion, true);
            }
        }
        private static async Task UpdateGeofencingZonesInDbAsync(List<GeoRegion> igeoregions, List<GeoRegion> dblist)
        {
            // A stored row with the same id and other accuracy, questionnaire, coordinates or an
            // empty identifier marks the server region for update.
            List<GeoRegion> updateList = igeoregions
                .Where(nb => dblist.Any(f => f.Id == nb.Id
                && (f.DesiredAccuracy != nb.DesiredAccuracy
                    || f.QuestionnaireId != nb.QuestionnaireId
                    || string.IsNullOrEmpty(f.Identifier)
                        || f.Latitude != nb.Latitude || f.Longitude != nb.Longitude))).ToList();

            foreach (var item in updateList)
            {
                //Get the geoRegion that matches on id.
                var updateRegion = await DbHandler.GetGeoRegionAsync(item.Id);

                //Set Value changed to true if geofence has changed
                if (updateRegion != null)
                {
                    if (updateRegion.Identifier != item.Identifier ||
                        updateRegion.Latitude != item.Latitude || updateRegion.Longitude != item.Longitude || updateRegion.DesiredAccuracy != item.DesiredAccuracy)
                        ValueChanged = true;

                    //If region has been removed it will be null
                    updateRegion.Identifier = item.Id.ToString();
                    updateRegion.Latitude = item.Latitude;
                    updateRegion.Longitude = item.Longitude;
                    updateRegion.DesiredAccuracy = item.DesiredAccuracy;
                    updateRegion.QuestionnaireId = item.QuestionnaireId;
                    updateRegion.Description = item.Description;
                    // QuestionnaireId and Description are copied, but a change in them alone does
                    // not set ValueChanged.
                    await DbHandler.UpdateAsync(updateRegion, true);
                }
            }
        }

        /// <summary>
        /// Insert of Update DailyPoint
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static async Task GeoPointUpdate(IGeoPoint point)
        {
            if (point is GeoPoint gp)
            {
                await DbHandler.InsertAsync(gp, true);
                // The point is stored even without a date; only dated points can open a daily
                // mark.
                if (gp.GeoDate.HasValue)
                {
                    await UpdateDailyPoint(gp.GeoDate.Value);
                }
            }
        }

        public static async Task UpdateDailyPoint(DateTime geoPointDate)
        {
            if (LastGeoPoint.HasValue)
            {
                // Runs at most once per calendar day in memory; LastGeoPoint starts as yesterday
                // so the first point after start is checked.
                if (LastGeoPoint.Value.Date != DateTime.Now.Date)
                {
                    //Get the date of the current geoPoint to ensure that we dont enter a entry during midnight
                    var date = geoPointDate.Date;

                    //Get all the current daily points
                    var dailyPoints = await DbHandler.GetDailyPointsAsync();
                    if (dailyPoints != null && dailyPoints.Count > 0)
                    {
                        //Ensure that there is not an entry for the current day, sanity check
                        if (dailyPoints.Where(x => x.Date == date).FirstOrDefault() != null)
                            //There is an entry for the day.
                            return;

                        //If the DailyPoint Count is 7 then delete the first in list
                        if (dailyPoints.Count > 6)
                        {
                            //Delete the oldes record
                            await DbHandler.DeleteDailyPoint(dailyPoints.OrderBy(x => x.Date).First().Date);
                        }
                    }
                    //Add new daily Point
                    LastGeoPoint = geoPointDate;
                    // The point's own date is stored, not today's, so a point taken before
                    // midnight is logged on its day.
                    await DbHandler.InsertOrReplaceAsync(new DailyPoint() { Date = geoPointDate.Date }, true);
                }
            }
        }
        public static async Task GeofenceEnterExit(IGeofencePing ping, int? zoneStay)
        {
            //Set GeoPing
            if (ping is GeofencePing geofencePing)
                await DbHandler.InsertAsync(geofencePing, true);
        }
        private static async void AddGeofenceToGeoPoint(IGeofencePing ping, LookupPair lk)
        {
            //Set GeoPoint
            var geo = new GeoPoint()
            {
                UserId = Login.AppUser?.Id ?? 0
                , DeviceId = Login.AppUser?.UserDevice?.DeviceId ?? Helper.GetDeviceId()
                , Longitude = lk.Longitude
                , Latitude = lk.Latitude
                , GeoDate = ping.PingDate
                , HorizontalAccuracy = ping.Accuracy
                , Speed = null
                , Altitude = null
                , Course = null
                , InputSource = GeoSource.Geofence
            };

            await GeoPointUpdate(geo);
        }
        /// <summary>
        /// LAst gps inpu
        /// </summary>
        public static DateTime? LastGeoPoint { get; set; } = DateTime.Now.AddDays(-1);

        public static bool ValueChanged { get; set; } = false;

        /// <summary>
        /// Sync LocationParameter from Api
        /// </summary>
        /// <returns></returns>
        static SemaphoreSlim _mSemaphore = new SemaphoreSlim(1);
        public static async Task RefreshLocationParameterAsync(List<LocationParameter> locationParameters)
        {
            try
            {
                await _mSemaphore.WaitAsync();

                if (locationParameters != null && locationParameters.Count > 0)
                {
                    foreach (var item in locationParameters)
                    {
                        // Matched by Activity; updating assumes the row found for that activity
                        // has the same key as the incoming item.
                        if (await DbHandler.GetLocationParameterAsync(item.Activity) == null)
                        {
                            await DbHandler.InsertAsync(item, true);
                        }
                        else
                        {
                            await DbHandler.UpdateAsync(item, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, "LocationHelper", "RefreshLocationParameterAsync");
            }
            finally
            {
                _mSemaphore.Release();
            }
        }
    }
}
