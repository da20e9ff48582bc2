/*
 * Declares the settable fields of one beacon ping for a user and device; most measurement fields
 * are nullable, so a record can leave them unset.
 */
using System;
using DormeLia.Common.Model;

namespace DormeLia.Common.Interface
{
    public interface IBeaconPing
    {
        int Id { get; set; }

        int UserId { get; set; }

        string DeviceId { get; set; }

        string Identifier { get; set; }

        string Uuid { get; set; }

        int? Major { get; set; }

        int? Minor { get; set; }

        /// <summary>
        /// Non-nullable: a default value is 0, which is Enter in BeaconPingType, not Unknown.
        /// </summary>
        BeaconPingType Type { get; set; }

        DateTime? PingDate { get; set; }

        short? Proximity { get; set; }

        int? BeaconId { get; set; }

        int? ZoneStay { get; set; }

        bool? DistanceWarning { get; set; }
    }
}
