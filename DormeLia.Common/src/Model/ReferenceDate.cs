/*
 * SQLite row that maps a reference id, its primary key, to a date.
 */
using DormeLia.Common.Interface;
using SQLite;
using System;

namespace DormeLia.Common.Model
{
    public class ReferenceDate: IReferenceDate
    {
        [PrimaryKey]
        public int ReferenceId { get; set; }
        public DateTime Date { get; set; }
    }
}
