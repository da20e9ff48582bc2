/*
 * Android location permission states; many names are aliases. For example, Granted, Ok and
 * NotAvaible all equal Authorized (0), and Blocked equals DeniedDontAskAgain.
 */
namespace DormeLia.Common
{
    public enum LocationStateAndroid
    {
        Authorized = 0,
        Denied = 1,
        DeniedDontAskAgain = 2,
        Allowed = Authorized,
        Granted = Authorized,
        Ok = Authorized,
        BackgroundLocationIfNeeded = Authorized,
        NotAvaible = Authorized,
        Blocked = DeniedDontAskAgain,
        NotAsked = 3,
        NotGranted = NotAsked
    }
}
