/*
 * SQLite row of location request settings for one activity type. It is keyed by ActivityType, so
 * there is at most one row per activity value.
 */
using DormeLia.Common.Interface;
using SQLite;

namespace DormeLia.Common.Model
{
    public class LocationParameter: ILocationParameter
    {
        /// <summary>
        /// Aliased ActivityType names share a number, so Driving and InVehicle, for example,
        /// address the same row.
        /// </summary>
        [PrimaryKey]
        public ActivityType Activity { get; set; }
        public double DesiredAccuracy { get; set; }
        public double MinDistanceFilter { get; set; }
        public double MaxDistanceFilter { get; set; }
        public double MinMaxBoundary { get; set; }
        public bool IsDefault { get; set; }
        //must be long
        public long Interval { get; set; }
        //must be long
        public long FastestInterval { get; set; }
        public int Priority { get; set; }
        //must be long
        public long MaxWaitTime { get; set; }
        public long MaxInterval { get; set; }
        public long MaxFastestInterval { get; set; }

    }
}
