/*
 * Declares a support form entry: username, contact name and mail, message text and submission
 * date.
 */
using System;

namespace DormeLia.Common.Interface
{
    public interface ISupportFormular
    {
        int Id { get; set; }

        string Username { get; set; }

        string Name { get; set; }

        string Mail { get; set; }

        string Text { get; set; }

        DateTime SupportDate { get; set; }
    }
}
