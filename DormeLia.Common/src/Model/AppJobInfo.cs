/*
 * SQLite row holding the last-run timestamps for app jobs and two flags; it implements
 * IAppJobInfo.
 */
using DormeLia.Common.Interface;
using SQLite;
using System;

namespace DormeLia.Common.Model
{
    public class AppJobInfo: IAppJobInfo
    {
        /// <summary>
        /// Id defaults to 1 and is not auto-incremented, so every new instance addresses the same
        /// primary key, and inserting or replacing a fresh instance targets row 1.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; } = 1;
        public DateTime? LastUploadDate { get; set; }
        public DateTime? LastFullUploadDate { get; set; }
        public DateTime? LastRestartDate { get; set; }
        public DateTime? LastTrackingJobRunDate { get; set; }
        public DateTime? LastLogin { get; set; }
        public DateTime? LastZoneChange { get; set; }
        public DateTime? LastBluetoothCheck { get; set; }
        public DateTime? LastGapClick { get; set; }        
        public bool DontShow { get; set; }
        public bool FirstMotionPermissionRequested { get; set; }
    }
}
