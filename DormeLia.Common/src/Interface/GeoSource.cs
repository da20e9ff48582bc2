/*
 * Where a geo record came from; the enum is stored as sbyte, so every value must stay within -128
 * to 127.
 */
namespace DormeLia.Common.Interface
{
    public enum GeoSource : sbyte
    {
        Unknown = 0,
        GeoPoint = 1,
        Beacon = 2,
        Geofence = 3,
        VisitedPlaces = 4,
        JobScheduler = 5,
        Android = 6,
        IOS = 7
    }
}
