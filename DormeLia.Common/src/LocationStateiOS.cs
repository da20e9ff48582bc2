/*
 * iOS location authorization states from NotDetermined (0) to Restricted (4), with Always,
 * AlwaysGranted, Whenintuse and NotGranted as aliases.
 */
namespace DormeLia.Common
{
    public enum LocationStateiOS
    {
        NotDetermined = 0,
        AuthorizedAlways = 1,
        AuthorizedWhenInUse = 2,
        Denied = 3,
        Restricted = 4,
        Always = AuthorizedAlways,
        AlwaysGranted = AuthorizedAlways,
        Whenintuse = AuthorizedWhenInUse,
        NotGranted = Denied
    }
}
