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
        DataOnly = 3
    }
}
