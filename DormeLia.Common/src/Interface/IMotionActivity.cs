/*
 * Declares one recorded motion activity for a user and device, with type, event, confidence, name
 * and optional timestamps.
 */
using System;

namespace DormeLia.Common.Interface
{
    public interface IMotionActivity
    {
        int Id { get; set; }

        int UserId { get; set; }

        string DeviceId { get; set; }

        ActivityType Activity { get; set; }

        ActivityEvent Event { get; set; }

        DateTime? ActivityDate { get; set; }

        long? ElapsedRealTimeNanos { get; set; }

        string ActivityName { get; set; }


        ActvityConfidence Confidence { get; set; }


        /// <summary>
        /// Non-nullable, so every record has an upload status, false by default.
        /// </summary>
        bool Uploaded { get; set; }
    }
}
