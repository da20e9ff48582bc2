using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AltBeaconOrg.BoundBeacon;
using DormeLia.BLL_Track;
using DormeLia.Common.Model;

namespace DormeLia.BLL_Android
{
    /// <summary>
    /// Turns beacon region events into BeaconPing rows. Uuid, Major and Minor come from the
    /// identifiers Id1 to Id3; BeaconId is the stored beacon zone with the same identifiers.
    /// </summary>
    public static class BeaconHandler
    {
        public static void DidEnterRegion(Region region)
        {
            DormeLia.BLL_Track.Helper.LogExceptions(SendPingAsync(region.Id1, region.Id2, region.Id3, true));
        }

        public static void DidEnterRegion(List<Beacon> beacons)
        {
            foreach (var beacon in beacons)
            {
                DormeLia.BLL_Track.Helper.LogExceptions(SendPingAsync(beacon.Id1, beacon.Id2, beacon.Id3, true));
            }
        }

        public static void DidExitRegion(Region region)
        {
            DormeLia.BLL_Track.Helper.LogExceptions(SendPingAsync(region.Id1, region.Id2, region.Id3, false));
        }

        /// <summary>
        /// A region without a minor value gives the "withoutminor" ping types.
        /// </summary>
        private static async Task SendPingAsync(Identifier id1, Identifier id2, Identifier id3, bool enter)
        {
            TrackingStarter.CheckDb();
            if (Login.AppUser == null || Login.AppUser.Id == 0)
                TrackingStarter.GetUser();

            var uuid = id1?.ToString();
            int? major = int.TryParse(id2?.ToString(), out var ma) ? ma : null;
            int? minor = int.TryParse(id3?.ToString(), out var mi) ? mi : null;
            var beaconRegion = await DbHandler.GetBeaconRegionAsync(uuid, major, minor);

            var ping = new BeaconPing
            {
                UserId = Login.AppUser?.Id ?? 0,
                DeviceId = Login.AppUser?.UserDevice?.DeviceId ?? DormeLia.BLL_Track.Helper.GetDeviceId(),
                Identifier = string.Join(":", new[] { uuid, id2?.ToString(), id3?.ToString() }.Where(x => x != null)),
                Uuid = uuid,
                Major = major,
                Minor = minor,
                Type = minor == null
                    ? (enter ? BeaconPingType.Enterwithoutminor : BeaconPingType.Exitwithoutminor)
                    : (enter ? BeaconPingType.Enter : BeaconPingType.Exit),
                PingDate = DateTime.Now,
                BeaconId = beaconRegion?.Id
            };
            await BeaconHelper.BeaconEnterExit(ping);
        }
    }
}
