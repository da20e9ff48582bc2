/*
 * Syncs a local table of beacon regions with a supplied list, ranks stored regions by distance
 * from a position, and records beacon pings. RefreshDbBeaconZonesAsyncTask reads one snapshot and
 * runs delete, insert and update passes against it under a one-slot semaphore, matching regions on
 * Id alone. The update pass raises the shared ValueChanged flag when a stored beacon's Uuid, Major
 * or Minor changes, and nothing in this class sets it back to false. The refresh and ping methods
 * log errors to Sentry and the error log and swallow them, while the ranking method returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DormeLia.Common;
using DormeLia.Common.Interface;
using DormeLia.Common.Model;

// ReSharper disable InconsistentNaming

namespace DormeLia.BLL_Track
{
    public static class BeaconHelper
    {
        /// <summary>
        /// A count of 1 serializes refreshes; the finally block releases it even when a pass
        /// throws.
        /// </summary>
        static SemaphoreSlim _mSemaphore = new SemaphoreSlim(1);
        public static bool ValueChanged { get; set; } = false;

        public static double LastGeoPointLatitude { get; set; } = 0;

        public static double LastGeoPointLongitude { get; set; } = 0;
        public static DateTime LastGeoPointDateTime { get; set; } = DateTime.Now;

        public static async Task RefreshDbBeaconZonesAsyncTask(List<BeaconRegion> regions)
        {
            try
            {
                await _mSemaphore.WaitAsync();
                // A null or empty list leaves the table untouched.
                if (regions != null && regions.Count > 0)
                {
                    var dbbeaconlist = await DbHandler.GetBeaconRegionsAsync();
                    if (dbbeaconlist == null || dbbeaconlist.Count == 0)
                    {
                        dbbeaconlist = new List<BeaconRegion>();
                    }
                    await RemoveBeaconRegionsFromDbAsync(regions, dbbeaconlist);
                    await InsertBeaconRegionsToDbAsync(regions, dbbeaconlist);
                    await UpdateBeaconRegionsInDbAsync(regions, dbbeaconlist);
                }
            }
            catch (Exception ex)
            {
                Sentry.SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, nameof(BeaconHelper), "RefreshDBBeaconZones");
            }
            finally
            {
                _mSemaphore.Release();
            }
        }

        private static async Task RemoveBeaconRegionsFromDbAsync(List<BeaconRegion> ibeaconregions,
            List<BeaconRegion> dblist)
        {
            // Stored regions whose Id appears nowhere in the input are deleted, whatever their
            // other fields hold.
            var deletelist = dblist.Where(reg => ibeaconregions.All(f => f.Id != reg.Id)).Select(reg => reg.Id).ToList();
            foreach (var s in deletelist)
            {
                await DbHandler.DeleteBeaconRegion(s);
            }
        }

        private static async Task InsertBeaconRegionsToDbAsync(IEnumerable<IBeaconRegion> ibeaconregions,
            IReadOnlyCollection<BeaconRegion> dblist)
        {
            // Takes regions whose Id has no stored row; items that implement IBeaconRegion but are
            // not BeaconRegion are skipped, because the insert call takes the concrete type.
            var insertList = ibeaconregions.Where(region => dblist.All(f => f.Id != region.Id)).ToList();
            foreach (var t in insertList)
            {
                if (t is BeaconRegion)
                {
                    await DbHandler.InsertOrReplaceAsync(t as BeaconRegion, true);
                }
            }
        }

        private static async Task UpdateBeaconRegionsInDbAsync(IEnumerable<IBeaconRegion> ibeaconregions,
            IReadOnlyCollection<BeaconRegion> dblist)
        {
            // A stored region is written only when Uuid, Major, Minor, QuestionnaireId, Longitude
            // or Latitude differs; a change to Distance alone triggers no write, though Distance
            // is copied when a write happens.
            var upDateList = ibeaconregions.Where(nb => dblist.Any(f => (f.Id == nb.Id) && (f.Uuid != nb.Uuid || f.Major != nb.Major || f.Minor != nb.Minor || f.QuestionnaireId != nb.QuestionnaireId || f.Longitude != nb.Longitude || f.Latitude != nb.Latitude))).ToList();
            foreach (var iBeaconRegion in upDateList)
            {
                var inDb = await DbHandler.GetBeaconRegionAsync(iBeaconRegion.Id);
                if (inDb != null)
                {
                    // Only a change of beacon identity sets ValueChanged; moving a region or
                    // giving it another questionnaire does not.
                    if (inDb.Uuid != iBeaconRegion.Uuid || inDb.Major != iBeaconRegion.Major ||
                        inDb.Minor != iBeaconRegion.Minor)
                    {
                        ValueChanged = true;
                    }
                    inDb.Id = iBeaconRegion.Id;
                    inDb.Uuid = iBeaconRegion.Uuid;
                    inDb.Major = iBeaconRegion.Major;
                    inDb.Minor = iBeaconRegion.Minor;
                    inDb.Latitude = iBeaconRegion.Latitude;
                    inDb.Longitude = iBeaconRegion.Longitude;
                    inDb.QuestionnaireId = iBeaconRegion.QuestionnaireId;
                    inDb.Distance = iBeaconRegion.Distance;
                    await DbHandler.UpdateAsync(inDb, true);
                }
            }
        }

        /// <summary>
        /// Loads all stored regions, sets each one's Distance in place and returns them sorted
        /// nearest first; returns null when the table read gives null or any step throws.
        /// </summary>
        public static async Task<IList<BeaconRegion>> CreateBeaconRegionListAsync(double latitude, double longitude)
        {
            try
            {
                var liregion = await DbHandler.GetBeaconRegionsAsync();
                if (liregion == null)
                {
                    return null;
                }
                foreach (var item in liregion)
                {
                    if (item.Longitude != null && item.Latitude != null)
                    {
                        // Zones with a coordinate outside the valid range get a tiny distance, so
                        // they sort ahead of every measured zone regardless of position; west and
                        // south of zero are measured like any other place.
                        if (item.Longitude < -180 || item.Latitude < -90)
                        {
                            item.Distance = 0.00001;
                            continue;
                        }
                        // Haversine.Calculate receives the caller's position first and the zone's
                        // coordinates second.
                        item.Distance = Haversine.Calculate(latitude, longitude, (double)item.Latitude, (double)item.Longitude);
                    }
                    else
                    {
                        // Zones lacking either coordinate get 9999, placing them after every
                        // measured zone nearer than that; e.g. distances 2.5, 9999 for a zone
                        // without coordinates, and 0.00001 for one at longitude -200, sort as
                        // 0.00001, 2.5, 9999.
                        item.Distance = 9999;
                    }
                }
                // OrderBy is stable, so zones with equal Distance keep their table order.
                return liregion.OrderBy(x => x.Distance).ToList();
            }
            catch (Exception ex)
            {
                Sentry.SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, nameof(BeaconHelper), nameof(CreateBeaconRegionListAsync));
                return null;
            }
        }

        public static async Task BeaconEnterExit(IBeaconPing ping)
        {
            try
            {
                // Only concrete BeaconPing instances are stored; other IBeaconPing implementations
                // are dropped without notice.
                if (ping is BeaconPing beaconPing)
                {
                    await DbHandler.InsertAsync(beaconPing, true);
                }
            }
            catch (Exception ex)
            {
                Sentry.SentrySdk.CaptureException(ex);
                ErrorHandler.WriteErrorMessage(ErrorHandler.CreateErrorString(ex), AppMessagetype.Error, nameof(BeaconHelper), nameof(BeaconEnterExit));
            }
        }



        /// <summary>
        /// Builds a beacon-sourced GeoPoint at the lookup pair's coordinates and the ping's date
        /// with accuracy 1, using user id 0 and the device id from Helper when no user is logged
        /// in, and hands it to LocationHelper.GeoPointUpdate; being async void, its caller cannot
        /// await it.
        /// </summary>
        private static async void AddBeaconToGeoPoint(IBeaconPing ping, LookupPair lk)
        {
            await LocationHelper.GeoPointUpdate(new GeoPoint()
            {
                UserId = Login.AppUser?.Id ?? 0,
                DeviceId = Login.AppUser?.UserDevice?.DeviceId ?? Helper.GetDeviceId(),
                Longitude = lk.Longitude,
                Latitude = lk.Latitude,
                GeoDate = ping.PingDate,
                HorizontalAccuracy = 1,
                Speed = null,
                Altitude = null,
                Course = null,
                InputSource = GeoSource.Beacon
            });
        }
    }
}
