/*
 * SQLite row for one detected motion activity of a user and device, with its time, event,
 * confidence and an Uploaded flag.
 */
using DormeLia.Common.Interface;
using SQLite;
using System;

namespace DormeLia.Common.Model
{
    public class MotionActivity: IMotionActivity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int UserId { get; set; }
        public string DeviceId { get; set; }
        public DateTime? ActivityDate { get; set; }
        public Int64? ElapsedRealTimeNanos { get; set; }
        /// <summary>
        /// Activity, Event and Confidence start at their -1 values and Uploaded starts at false
        /// until they are filled.
        /// </summary>
        public ActivityType Activity { get; set; } = ActivityType.NotDetermined;
        public ActivityEvent Event { get; set; } = ActivityEvent.NotDetermined;
        public ActvityConfidence Confidence { get; set; } = ActvityConfidence.Missing;
        public string ActivityName { get; set; }
        public bool Uploaded { get; set; } = false;
    }
}
