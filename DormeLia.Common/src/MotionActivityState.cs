/*
 * Motion activity permission state, with two distinct denied values, Denied and DeniedApp.
 */
namespace DormeLia.Common
{
    public enum MotionActivityState
    {
        NotDetermined = 0,
        Authorized = 1,
        Denied = 2,
        DeniedApp = 3
    }
}
