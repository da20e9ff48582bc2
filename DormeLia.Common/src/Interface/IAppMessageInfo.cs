/*
 * Contract for an app log message tagged with user, device, source class and method, message type
 * and app version. AddMessageInfo fills all of these in one call, and the AppMessageInfo
 * implementation also stamps the time.
 */
using System;
using DormeLia.Common.Model;

namespace DormeLia.Common.Interface
{
    public interface IAppMessageInfo
    {
        int Id { get; set; }
        int UserId { get; set; }
        string DeviceId { get; set; }
        string Message { get; set; }
        DateTime? Messagetime { get; set; }
        AppMessagetype Messagetype { get; set; }
        string Class { get; set; }
        string Method { get; set; }
        string AppVersion { get; set; }

        void AddMessageInfo(string message, AppMessagetype messagetype, string Class, string method, int userId, string deviceId, string appVersion);
    }
}
