/*
 * Data exchanged at login: the credentials, project progress and consent flags, the device, and
 * lists of collected pings, points, messages, activities and accelerometer windows. It has no
 * SQLite attributes.
 */
using DormeLia.Common.Interface;
using System;
using System.Collections.Generic;

namespace DormeLia.Common.Model
{
    public class UserLogin: IUserLogin
    {
        /// <summary>
        /// Id starts at 0 rather than null, even though the type is nullable.
        /// </summary>
        public int? Id { get; set; } = 0;
        public string Username { get; set; }
        public string Password { get; set; }
        public ProjectStep ProjectState { get; set; }
        public bool DataProtectAgrreement { get; set; } = false;
        public bool InstructionFinished { get; set; } = false;
        public bool Verification { get; set; } = false;
        public bool SaveSensorData { get; set; } = false;
        public bool GetSensorData { get; set; } = false;
        public bool FinishParticipation { get; set; } = false;
        public string FinishParticipationText { get; set; }
        //device data
        public IDevice UserDevice { get; set; }

        /// <summary>
        /// The collected lists have no initializer, so they stay null until they are filled.
        /// </summary>
        public List<BeaconPing> BeaconPings {set; get;}
        public List<GeofencePing> GeofencePings { set; get; }
        public List<GeoPoint> GeoPoints { set; get; }
        public List<AppMessageInfo> AppMessages { set; get; }
        public List<MotionActivity> MotionActivities { set; get; }
        public List<Accelerometer> Accelerometers { set; get; }

        //update after login procedure with new values
        public string DeviceLanguage { get; set; }
        public DateTime? CurrentReferenceDay { get; set; }
    }
}
