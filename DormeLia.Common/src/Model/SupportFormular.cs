/*
 * Support form contents: username, name, mail, text and date. Unlike the model rows around it, it
 * has no SQLite attributes.
 */
using DormeLia.Common.Interface;
using System;

namespace DormeLia.Common.Model
{
    public class SupportFormular : ISupportFormular
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string Name { get; set; }
        public string Mail { get; set; }
        public string Text { get; set; }
        public DateTime SupportDate { get; set; }
    }
}
