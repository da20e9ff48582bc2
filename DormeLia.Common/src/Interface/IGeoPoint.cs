/*
 * Declares one location sample for a user and device: latitude, longitude, time, accuracy,
 * altitude, speed, course and floor, all nullable, plus a required GeoSource.
 */
using System;
using DormeLia.Common.Model;

namespace DormeLia.Common.Interface
{
    public interface IGeoPoint
    {
        int Id { get; set; }

        int UserId { get; set; }

        string DeviceId { get; set; }

        double? Latitude { get; set; }

        double? Longitude { get; set; }

        DateTime? GeoDate { get; set; }

        double? HorizontalAccuracy { get; set; }

        double? Altitude { get; set; }

        double? AltitudeAccuracy { get; set; }

        double? Speed { get; set; }

        double? Course { get; set; }

        int? Floor { get; set; }

        /// <summary>
        /// Unlike the measurements, this is non-nullable, so every sample carries a source.
        /// </summary>
        GeoSource InputSource { get; set; }
    }
}
