/*
 * Finer Android location permission states that separate a missing background permission (3) from
 * no location permission at all (4). The other names are aliases of these values, and
 * LocationAlways has the same value as Denied (1).
 */
namespace DormeLia.Common
{
    public enum LocationStateAndroidDetail
    {
        Authorized = 0,
        Denied = 1,
        DeniedDontAskAgain = 2,
        BackGroundPermissionMissing = 3,
        AllPermissionsGranted = Authorized,
        LocationOk = Authorized,
        SetForeground = Authorized,
        NoBackgroundPermission = BackGroundPermissionMissing,
        SetBackground = BackGroundPermissionMissing,
        LocationAlways = Denied,
        NoLocationPermission = 4,
        NotSet = NoLocationPermission
    }
}
