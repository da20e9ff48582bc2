/*
 * Declares location-tracking settings for one ActivityType: desired accuracy, minimum and maximum
 * distance filters with a boundary between them, interval limits, priority, wait time and a
 * default flag.
 */
namespace DormeLia.Common.Interface
{
    public interface ILocationParameter
    {
        ActivityType Activity { get; set; }

        double DesiredAccuracy { get; set; }

        double MinDistanceFilter { get; set; }

        double MaxDistanceFilter { get; set; }

        double MinMaxBoundary { get; set; }

        bool IsDefault { get; set; }

        long Interval { get; set; }

        long FastestInterval { get; set; }

        int Priority { get; set; }

        long MaxWaitTime { get; set; }

        long MaxInterval { get; set; }

        long MaxFastestInterval { get; set; }
    }
}
