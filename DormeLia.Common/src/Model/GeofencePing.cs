/*
 * SQLite row for one geofence crossing of a user and device, with position, accuracy and the
 * related geofence id.
 */
using DormeLia.Common.Interface;
using SQLite;
using System;

namespace DormeLia.Common.Model
{
    public class GeofencePing: IGeofencePing
    {
        /// <summary>
        /// Id is assigned by SQLite on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int UserId { get; set; }
        public string DeviceId { get; set; }
        public string Identifier { get; set; }
        /// <summary>
        /// Type starts as Unknown (-1) until it is set.
        /// </summary>
        public GeofenceType Type { get; set; } = GeofenceType.Unknown;
        public DateTime? PingDate { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public double? Accuracy { get; set; }
        public int? GeofenceId { get; set; }
    }
}
