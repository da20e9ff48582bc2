/*
 * Declares a reference-day reset for a username at a given ProjectStep.
 */
using System;

namespace DormeLia.Common.Interface
{
    public interface IResetReferenceDay
    {
        int Id { get; set; }

        string Username { get; set; }

        ProjectStep Step { get; set; }

        DateTime ReferenceDay { get; set; }
    }
}
