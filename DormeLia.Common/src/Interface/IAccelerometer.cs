/*
 * Contract for one summarized accelerometer window: the window start plus the average, maximum,
 * minimum and standard deviation of each axis. Model.Accelerometer implements it as a SQLite row.
 */
using System;

namespace DormeLia.Common.Interface
{
    public interface IAccelerometer
    {
        int Id { get; set; }
        DateTime StartWindow { get; set; }
        double AverageX { get; set; }
        double AverageY { get; set; }
        double AverageZ { get; set; }
        double MaxX { get; set; }
        double MaxY { get; set; }
        double MaxZ { get; set; }
        double MinX { get; set; }
        double MinY { get; set; }
        double MinZ { get; set; }
        double StdDevX { get; set; }
        double StdDevY { get; set; }
        double StdDevZ { get; set; }
    }
}
