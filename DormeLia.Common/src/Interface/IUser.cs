/*
 * Declares the full user record: credentials and login state, project step and consent and
 * participation flags, personal data, scan and heading settings, the current device, region,
 * string, parameter and reference-day lists, and per-kind upload success flags. Settings such as
 * the zone counts, fetch interval, scan and break times and the heading values are nullable, so
 * each can stay unset. The interface adds two operations, a password check and device
 * registration, to an otherwise plain data shape.
 */
using System;
using System.Collections.Generic;
using DormeLia.Common.Model;

namespace DormeLia.Common.Interface
{
    public interface IUser
    {
        /// <summary>
        /// A second integer key beside Id; the interface does not tie the two together.
        /// </summary>
        int UId { get; set; }

        int Id { get; set; }


        string Username { get; set; }

        string Password { get; set; }

        LoginState Login { get; set; }

        ProjectStep ProjectState { get; set; }

        bool Verification { get; set; }

        bool ShowAdminMessage { get; set; }

        bool DataProtectAgrreement { get; set; }

        bool InstructionFinished { get; set; }

        bool FinishParticipation { get; set; }

        string FinishParticipationText { get; set; }

        bool SaveSensorData { get; set; }

        bool GetSensorData { get; set; }

        string Name { get; set; }

        int YearOfBirth { get; set; }

        string QuestionnaireUrl { get; set; }

        /// <summary>
        /// Nullable, so a user can exist before any reference day is set.
        /// </summary>
        DateTime? CurrentReferenceDay { get; set; }

        int? BeaconZones { get; set; }

        int? GeofenceZones { get; set; }

        int? FetchIntervall { get; set; }

        int? BackgroundScan { get; set; }

        int? BackgroundBreak { get; set; }

        Double? HeadingFilter { get; set; }

        Double? HeadingFilterWalking { get; set; }

        Double? HeadingDelaySecondsAutomotive { get; set; }

        Double? HeadingDelaySecondsGeneral { get; set; }

        Double? HeadingDelaySecondsWalking { get; set; }


        /// <summary>
        /// Takes both username and password as arguments rather than only a password, so it is not
        /// limited to comparing against this record's own Username; the match rule is left to
        /// implementers.
        /// </summary>
        bool CheckPassword(string username, string password);

        IDevice UserDevice { get; set; }
        /// <summary>
        /// Takes one IDevice while UserDevice holds a single device; how the two relate is left to
        /// implementers.
        /// </summary>
        void AddDevice(IDevice usrDevice);



        /// <summary>
        /// These lists hold concrete model classes, not the matching interfaces such as IGeoRegion.
        /// </summary>
        System.Collections.Generic.List<GeoRegion> GeoRegions { get; set; }

        System.Collections.Generic.List<BeaconRegion> BeaconRegions { get; set; }

        System.Collections.Generic.List<AppString> AppStrings { get; set; }

        System.Collections.Generic.List<LocationParameter> LocationParameters { get; set; }


        System.Collections.Generic.List<ReferenceDate> ReferenceDays { get; set; }


        /// <summary>
        /// One success flag per uploaded data kind, so each kind's result is tracked separately.
        /// </summary>
        bool GeoFencePingUploadSuccess { get; set; }

        bool BeaconPingUploadSuccess { get; set; }

        bool GeoPointUploadSuccess { get; set; }

        bool AppMessagesUploadSuccess { get; set; }

        bool MotionActivityUploadSuccess { get; set; }

        bool AccelerometerUploadSuccess { get; set; }


        MotionActivityState TrackMotionActivityState { get; set; }

        ReferenceDayChange ReferenceDayChangeShow { get; set; }
    }
}
