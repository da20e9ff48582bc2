namespace DormeLia.Common
{
    /// <summary>
    /// DeniedDontAskAgain means the permission can no longer be requested.
    /// </summary>
    public enum LocationStateAndroid
    {
        Authorized = 0,
        Denied = 1,
        DeniedDontAskAgain = 2
    }
}
