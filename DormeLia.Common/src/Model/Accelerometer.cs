/*
 * SQLite row for one summarized accelerometer window; it implements IAccelerometer.
 */
using DormeLia.Common.Interface;
using SQLite;
using System;

namespace DormeLia.Common.Model
{
    public class Accelerometer: IAccelerometer
    {
        /// <summary>
        /// AutoIncrement lets SQLite assign Id on insert, so a new row needs no id set beforehand.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// StartWindow is the only timestamp, so each row stands for a single window of per-axis
        /// statistics.
        /// </summary>
        public DateTime StartWindow { get; set; }
        public double AverageX { get; set; }
        public double AverageY { get; set; }
        public double AverageZ { get; set; }
        public double MaxX { get; set; }
        public double MaxY { get; set; }
        public double MaxZ { get; set; }
        public double MinX { get; set; }
        public double MinY { get; set; }
        public double MinZ { get; set; }
        public double StdDevX { get; set; }
        public double StdDevY { get; set; }
        public double StdDevZ { get; set; }
    }
}
