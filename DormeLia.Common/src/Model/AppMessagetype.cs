/*
 * Kinds of app messages; Info and DEBUG are aliases of Information and Debug, so each pair stores
 * the same number.
 */
namespace DormeLia.Common.Model
{
    public enum AppMessagetype
    {
        Login = 0,
        GeoUpload = 1,
        Error = 2,
        Warning = 3,
        Information = 4,
        Info = Information,
        Debug = 5,
        DEBUG = Debug,
        DbMessage = 6,
        ISSUE = 7,
        SUCCESS = 8,
        Notification = 9,
        Alert = 10,
        appcrash = 11,
        log = 12
    }

}
