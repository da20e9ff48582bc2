/*
 * Push permission state; Allowed and Set alias Authorized, while Blocked and NotGranted alias
 * Denied.
 */
namespace DormeLia.Common
{
    public enum PushStateApp
    {
        NotDetermined = 0,
        Authorized = 1,
        Denied = 2,
        Allowed = Authorized,
        Set = Authorized,
        Blocked = Denied,
        NotGranted = Denied
    }
}
