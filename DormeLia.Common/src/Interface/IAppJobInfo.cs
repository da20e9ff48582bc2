/*
 * Contract for a record of when background jobs and user-facing events last happened. Each
 * timestamp is nullable, so an unset value stays null, and two flags sit alongside them.
 * AppJobInfo implements it as a single SQLite row.
 */
using System;
using DormeLia.Common.Model;

namespace DormeLia.Common.Interface
{
    public interface IAppJobInfo
    {
        int Id { get; set; }
        DateTime? LastUploadDate { get; set; }
        DateTime? LastFullUploadDate { get; set; }
        DateTime? LastRestartDate { get; set; }
        DateTime? LastTrackingJobRunDate { get; set; }
        DateTime? LastLogin { get; set; }
        DateTime? LastZoneChange { get; set; }
        DateTime? LastBluetoothCheck { get; set; }
        DateTime? LastGapClick { get; set; }
        bool DontShow { get; set; }
        bool FirstMotionPermissionRequested { get; set; }
    }
}
