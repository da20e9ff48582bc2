namespace DormeLia.Common.Model
{
    /// <summary>
    /// Values are stored as integers, so existing numbers must not change.
    /// </summary>
    public enum AppMessagetype
    {
        Login = 0,
        GeoUpload = 1
    }

}
