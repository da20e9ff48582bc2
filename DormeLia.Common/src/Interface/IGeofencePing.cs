/*
 * Declares one geofence event for a user and device: region identifier, optional time,
 * coordinates, accuracy and geofence id, and a required GeofenceType.
 */
using System;

namespace DormeLia.Common.Interface
{
    public interface IGeofencePing
    {
        int Id { get; set; }

        int UserId { get; set; }

        string DeviceId { get; set; }

        string Identifier { get; set; }

        DateTime? PingDate { get; set; }

        double? Latitude { get; set; }

        double? Longitude { get; set; }

        double? Accuracy { get; set; }

        GeofenceType Type { get; set; }

        int? GeofenceId { get; set; }
    }
}
