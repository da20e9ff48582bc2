/*
 * Holds an optional id, a minute count and a coordinate; every field is nullable.
 */
using System;

namespace DormeLia.Common
{
    public class LookupPair
    {
        public int? Id { get; set; }
        public short? Minutes { get; set; }
        public Double? Longitude { get; set; }
        public Double? Latitude { get; set; }
    }
}
