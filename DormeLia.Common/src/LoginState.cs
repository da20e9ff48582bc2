/*
 * Login and connection outcomes as integer codes; several names are aliases sharing one value, so
 * a stored value cannot tell, for example, NOUSER from TokenFalse.
 */
namespace DormeLia.Common
{
    /// <summary>
    /// Negative values are failures before any check; positive ones are successes.
    /// </summary>
    public enum LoginState
    {
        UserExistsAlready = -2,
        NoConnection = -1,
        Failed = 0,
        SuccessUser = 1,
        SuccessAdmin = 2,
        DataOnly = 3,
        /// <summary>
        /// Each alias equals its target, so a switch cannot have a case for both names.
        /// </summary>
        NONETWORK = NoConnection,
        NoneInternet = NoConnection,
        NOUSER = Failed,
        TokenFalse = Failed,
        NotLoggedIn = Failed,
        ACTIVE = SuccessUser,
        Admin = SuccessAdmin,
        INACTIVE = 4,
        PasswordMust = 5,
        LoggedIn = 6,
        InTracking = 7,
        Offline = 8,
        ISREGISTRATED = 9,
        RequestFailed = -3,
        Unknown = -4
    }
}
