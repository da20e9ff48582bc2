/*
 * SQLite row for one location fix of a user and device. Besides the position it holds optional
 * accuracy, altitude, speed, course and floor, the activity at that time and the source that
 * produced the fix.
 */
using DormeLia.Common.Interface;
using SQLite;
using System;


namespace DormeLia.Common.Model
{
    public class GeoPoint : IGeoPoint
    {
        /// <summary>
        /// Id is assigned by SQLite on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int UserId { get; set; }
        public string DeviceId { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public DateTime? GeoDate { get; set; }
        public double? HorizontalAccuracy { get; set; }
        public double? Altitude { get; set; }
        public double? AltitudeAccuracy { get; set; }
        public double? Speed { get; set; }
        public double? Course { get; set; }
        public int? Floor { get; set; }
        /// <summary>
        /// Starts as NotDetermined (-1) rather than null, even though the type is nullable.
        /// </summary>
        public ActivityType? Actvity { get; set; } = ActivityType.NotDetermined;
        public GeoSource InputSource { get; set; }
        public bool? CheckActivity { get; set; }
        public bool? Remove { get; set; }

    }
}
