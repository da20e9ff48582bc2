/*
 * SQLite row keyed by date, so there is one row per distinct DateTime value.
 */
using DormeLia.Common.Interface;
using SQLite;
using System;

namespace DormeLia.Common.Model
{
    public class DailyPoint: IDailyPoint
    {
        [PrimaryKey]
        public DateTime Date { get; set; }
    }
}
