/*
 * Pairs a settable date with a non-nullable double distance.
 */
using System;

namespace DormeLia.Common.Interface
{
    public interface IDailyValue
    {
        DateTime Date { get; set; }

        double Distance { get; set; }
    }
}
