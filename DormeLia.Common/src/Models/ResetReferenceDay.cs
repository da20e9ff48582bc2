/*
 * Pairs a username and a project step with a reference day; it has no SQLite key attributes.
 */
using DormeLia.Common.Interface;
using SQLite;
using System;

namespace DormeLia.Common.Models
{
    public class ResetReferenceDay: IResetReferenceDay
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public ProjectStep Step { get; set; }
        public DateTime ReferenceDay { get; set; }
    }
}
