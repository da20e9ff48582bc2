/*
 * Declares a record carrying one settable, non-nullable date.
 */
using System;

namespace DormeLia.Common.Interface
{
    public interface IDailyPoint
    {
        DateTime Date { get; set; }
    }
}
