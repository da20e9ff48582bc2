/*
 * Declares the payload for a login: credentials, project step, consent and participation flags,
 * the device, lists of beacon pings, geofence pings, geo points, app messages and motion
 * activities, plus device language and current reference day.
 */
using System;
using System.Collections.Generic;
using DormeLia.Common.Model;

namespace DormeLia.Common.Interface
{
    public interface IUserLogin
    {
        /// <summary>
        /// Nullable here, unlike the int Id in IUser, so a login can be built before any id is
        /// known.
        /// </summary>
        int? Id { get; set; }

        string Username { get; set; }

        string Password { get; set; }

        ProjectStep ProjectState { get; set; }

        bool DataProtectAgrreement { get; set; }

        bool InstructionFinished { get; set; }

        bool Verification { get; set; }

        bool FinishParticipation { get; set; }

        string FinishParticipationText { get; set; }

        bool SaveSensorData { get; set; }

        bool GetSensorData { get; set; }

        IDevice UserDevice { get; set; }

        /// <summary>
        /// These lists use concrete model classes rather than the IBeaconPing-style interfaces.
        /// </summary>
        System.Collections.Generic.List<BeaconPing> BeaconPings { get; set; }

        System.Collections.Generic.List<GeofencePing> GeofencePings { get; set; }

        System.Collections.Generic.List<GeoPoint> GeoPoints { get; set; }

        System.Collections.Generic.List<AppMessageInfo> AppMessages { get; set; }

        System.Collections.Generic.List<MotionActivity> MotionActivities { get; set; }

        string DeviceLanguage {get; set; }

        DateTime? CurrentReferenceDay { get; set; }
    }
}
