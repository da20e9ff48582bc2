/*
 * Upload decision from no connection (0) up to full upload (4); the lowercase names and
 * INTERVAL_SKIP are aliases with the same values.
 */
namespace DormeLia.Common
{
    public enum UploadType
    {
        NoConnection = 0,
        NoUpload = 1,
        DailyUpload = 2,
        ThreeDaysUpload = 3,
        FullUpload = 4,
        noNetwork = NoConnection,
        INTERVAL_SKIP = NoUpload,
        dailyUpload = DailyUpload,
        simpleThreeDaysUpload = ThreeDaysUpload,
        fullUpload = FullUpload
    }
}
