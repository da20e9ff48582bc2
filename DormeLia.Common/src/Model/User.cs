/*
 * Local user record stored as a SQLite row keyed by UId, holding login state, project progress,
 * consent flags, profile data and tracking settings. Properties marked Ignore stay in memory only:
 * the password, the device, the region, string, parameter and reference-day lists, and the
 * per-kind upload flags. A new User starts with an empty Device and Login set to Failed.
 * AddBasicUser or UpdateFields then copy the same set of values from another IUser, and
 * CheckPassword compares against the copied credentials.
 */
using System;
using DormeLia.Common.Interface;
using System.Collections.Generic;
using DormeLia.Common.Resources;
using SQLite;

namespace DormeLia.Common.Model
{
    public class User: IUser
    {
        /// <summary>
        /// UId is the table key and has no AutoIncrement; Id is a separate value copied from other
        /// users and is not used as a key here.
        /// </summary>
        [PrimaryKey]
        public int UId { get; set; }
        public int Id { get; set; }
        public string Username { get; set; }
        // Kept in the device's secure storage (DbHandler), never in the table.
        [Ignore]
        public string Password { get; set; }
        public LoginState Login { get; set; }
        public ProjectStep ProjectState { get; set; }
        public bool ShowAdminMessage { get; set; } = false;
        public bool DataProtectAgrreement { get; set; } = false;
        public bool InstructionFinished { get; set; } = false;
        public bool Verification { get; set; } = false;
        public bool FinishParticipation { get; set; } = false;
        public string FinishParticipationText { get; set; }
        public bool SaveSensorData { get; set; } = false;
        public bool GetSensorData { get; set; } = false;
        //profile data
        public string Name { get; set; }
        public int YearOfBirth { get; set; }
        public string QuestionnaireUrl { get; set; }
        public DateTime? CurrentReferenceDay { get; set; }
        public int? BeaconZones { get; set; }
        public int? GeofenceZones { get; set; }
        public int? FetchIntervall { get; set; }
        public int? BackgroundScan { get; set; }
        public int? BackgroundBreak { get; set; }
        /// <summary>
        /// The heading defaults (45 and 60, then delays of 10, 20 and 30) last only until
        /// AddBasicUser or UpdateFields copy values in, and those copies may replace them with
        /// null.
        /// </summary>
        public double? HeadingFilter { get; set; } = 45;
        public double? HeadingFilterWalking { get; set; } = 60;
        public double? HeadingDelaySecondsAutomotive { get; set; } = 10;
        public double? HeadingDelaySecondsGeneral { get; set; } = 20;
        public double? HeadingDelaySecondsWalking { get; set; } = 30;
        /// <summary>
        /// Neither copy method touches this, so it keeps its own value.
        /// </summary>
        public MotionActivityState TrackMotionActivityState { get; set; }
        /// <summary>
        /// Ignore keeps the device and these lists out of the user table; they live only on the
        /// in-memory object, and neither copy method touches them.
        /// </summary>
        [Ignore]
        public IDevice UserDevice { get; set; }
        [Ignore]
        public List<GeoRegion> GeoRegions { get; set; }
        [Ignore]
        public List<BeaconRegion> BeaconRegions { get; set; }
        [Ignore]
        public List<AppString> AppStrings { get; set; }
        [Ignore]
        public List<LocationParameter> LocationParameters { get; set; }
        [Ignore]
        public List<ReferenceDate> ReferenceDays { get; set; }

        /// <summary>
        /// Upload results for each kind of data, kept only in memory and starting false on every
        /// new object.
        /// </summary>
        [Ignore]
        public bool GeoFencePingUploadSuccess { get; set; } = false;
        [Ignore]
        public bool BeaconPingUploadSuccess { get; set; } = false;
        [Ignore]
        public bool GeoPointUploadSuccess { get; set; } = false;
        [Ignore]
        public bool AppMessagesUploadSuccess { get; set; } = false;
        [Ignore]
        public bool MotionActivityUploadSuccess { get; set; } = false;
        [Ignore]
        public ReferenceDayChange ReferenceDayChangeShow { get; set; }
        [Ignore]
        public bool AccelerometerUploadSuccess { get; set; } = false;

        /// <summary>
        /// Property initializers run before this body, so UserDevice is still null here and
        /// receives a new Device, while the heading defaults are already set.
        /// </summary>
        public User()
        {
            if (UserDevice == null)
            {
                UserDevice = new Device();
            }

            // A fresh object reports Failed until a copy method or a caller sets Login.
            Login = LoginState.Failed;
        }

        /// <summary>
        /// Overwrites this object's profile, consent, project and tracking values with those of
        /// usr. UId, the device, the lists, TrackMotionActivityState and the upload flags stay
        /// untouched. Nullable values are copied as they are, so a null HeadingFilter in usr
        /// replaces the default 45 with null. A null usr throws on the first read.
        /// </summary>
        public void AddBasicUser(IUser usr)
        {
            this.Id = usr.Id;
            this.Username = usr.Username;
            this.Password = usr.Password;
            this.Login = usr.Login;
            this.ShowAdminMessage = usr.ShowAdminMessage;
            this.DataProtectAgrreement = usr.DataProtectAgrreement;
            this.InstructionFinished = usr.InstructionFinished;
            this.BeaconZones = usr.BeaconZones;
            this.GeofenceZones = usr.GeofenceZones;
            this.FetchIntervall = usr.FetchIntervall;
            this.BackgroundScan = usr.BackgroundScan;
            this.BackgroundBreak = usr.BackgroundBreak;
            this.Name = usr.Name;
            this.YearOfBirth = usr.YearOfBirth;
            this.Verification = usr.Verification;
            this.QuestionnaireUrl = usr.QuestionnaireUrl;
            this.FinishParticipation = usr.FinishParticipation;
            this.FinishParticipationText = usr.FinishParticipationText;
            this.ProjectState = usr.ProjectState;
            this.CurrentReferenceDay = usr.CurrentReferenceDay;
            this.ReferenceDayChangeShow = usr.ReferenceDayChangeShow;
            this.HeadingFilter = usr.HeadingFilter;
            this.HeadingFilterWalking = usr.HeadingFilterWalking;
            this.HeadingDelaySecondsAutomotive = usr.HeadingDelaySecondsAutomotive;
            this.HeadingDelaySecondsGeneral = usr.HeadingDelaySecondsGeneral;
            this.HeadingDelaySecondsWalking = usr.HeadingDelaySecondsWalking;
            this.SaveSensorData = usr.SaveSensorData;
            this.GetSensorData = usr.GetSensorData;
        }

        /// <summary>
        /// Copies the same set of fields as AddBasicUser from usr and leaves the same members
        /// untouched.
        /// </summary>
        public void UpdateFields(IUser usr)
        {
            this.Id = usr.Id;
            this.Username = usr.Username;
            this.Password = usr.Password;
            this.Login = usr.Login;
            this.ShowAdminMessage = usr.ShowAdminMessage;
            this.DataProtectAgrreement = usr.DataProtectAgrreement;
            this.InstructionFinished = usr.InstructionFinished;
            this.BeaconZones = usr.BeaconZones;
            this.GeofenceZones = usr.GeofenceZones;
            this.FetchIntervall = usr.FetchIntervall;
            this.BackgroundScan = usr.BackgroundScan;
            this.BackgroundBreak = usr.BackgroundBreak;
            this.Name = usr.Name;
            this.YearOfBirth = usr.YearOfBirth;
            this.Verification = usr.Verification;
            this.QuestionnaireUrl = usr.QuestionnaireUrl;
            this.FinishParticipation = usr.FinishParticipation;
            this.FinishParticipationText = usr.FinishParticipationText;
            this.ProjectState = usr.ProjectState;
            this.CurrentReferenceDay = usr.CurrentReferenceDay;
            this.QuestionnaireUrl = usr.QuestionnaireUrl;
            this.ReferenceDayChangeShow = usr.ReferenceDayChangeShow;
            this.HeadingFilter = usr.HeadingFilter;
            this.HeadingFilterWalking = usr.HeadingFilterWalking;
            this.HeadingDelaySecondsAutomotive = usr.HeadingDelaySecondsAutomotive;
            this.HeadingDelaySecondsGeneral = usr.HeadingDelaySecondsGeneral;
            this.HeadingDelaySecondsWalking = usr.HeadingDelaySecondsWalking;
            this.SaveSensorData = usr.SaveSensorData;
            this.GetSensorData = usr.GetSensorData;
        }

        /// <summary>
        /// Returns true only when both the username and the password equal the stored values under
        /// ordinal, case-sensitive comparison, so "abc" against "ABC" gives false. Two nulls
        /// compare equal, so an object with neither value set accepts null for both.
        /// </summary>
        public bool CheckPassword(string username, string password)
        {
            if(this.Username != username)
            {
                return false;
            }
            if (this.Password != password)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the given reference as it is, replacing the Device made by the constructor; null
        /// is accepted and clears it.
        /// </summary>
        public void AddDevice(IDevice usrDevice)
        {
            this.UserDevice = usrDevice;
        }
    }
}
