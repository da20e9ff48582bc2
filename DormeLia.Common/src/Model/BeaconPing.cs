/*
 * SQLite row recording one beacon sighting for a user and device. It identifies the beacon by
 * Uuid, Major and Minor and stores the ping type and time, the proximity and the related zone
 * data.
 */
using DormeLia.Common.Interface;
using SQLite;
using System;

namespace DormeLia.Common.Model
{
    public class BeaconPing : IBeaconPing
    {
        /// <summary>
        /// Id is assigned by SQLite on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int UserId { get; set; }
        public string DeviceId { get; set; }
        public string Identifier { get; set; }
        public string Uuid { get; set; }
        public int? Major { get; set; }
        public int? Minor { get; set; }
        public BeaconPingType Type { get; set; }
        public DateTime? PingDate { get; set; }
        public short? Proximity { get; set; }
        public int? BeaconId { get; set; }
        public int? ZoneStay { get; set; }
        public bool? DistanceWarning { get; set; }
    }
}
