/*
 * Geofence transition direction, with Unknown at -1 below Enter (0) and Exit (1).
 */
namespace DormeLia.Common
{
    public enum GeofenceType
    {
        Unknown = -1,
        Enter = 0,
        Exit = 1
    }
}
