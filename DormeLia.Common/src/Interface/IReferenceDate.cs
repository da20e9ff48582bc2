/*
 * Pairs an integer reference id with a non-nullable date.
 */
using System;

namespace DormeLia.Common.Interface
{
    public interface IReferenceDate
    {
        int ReferenceId { get; set; }

        DateTime Date { get; set; }
    }
}
