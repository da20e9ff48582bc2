namespace DormeLia.Common.Model
{
    /// <summary>
    /// Severity levels for app messages.
    /// </summary>
    public enum AppMessagetype
    {
        Error,
        Warning,
        Information
    }
}
