/*
 * SQLite row of distance for a date, keyed by Date and starting at 0, with the ISO week and ISO
 * year of that date.
 */
using DormeLia.Common.Interface;
using SQLite;
using System;

namespace DormeLia.Common.Model
{
    public class DailyValue : IDailyValue
    {
        [PrimaryKey]
        public DateTime Date { get; set; }
        public double Distance { get; set; } = 0;
        public int ISOWeek { get; set; }
        public int ISOYear { get; set; }
    }
}
