/*
 * SQLite row for an app log message. Callers create an instance and fill it through
 * AddMessageInfo, which sets every field except Id.
 */
using DormeLia.Common.Interface;
using SQLite;
using System;

namespace DormeLia.Common.Model
{
    public class AppMessageInfo: IAppMessageInfo
    {
        /// <summary>
        /// Id is left for SQLite to assign on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int UserId { get; set; }
        public string DeviceId { get; set; }
        public string Message { get; set; }
        public DateTime? Messagetime { get; set; }
        public AppMessagetype Messagetype { get; set; }
        public string Class { get; set; }
        public string Method { get; set; }
        public string AppVersion { get; set; }

        public void AddMessageInfo(string message, AppMessagetype messagetype,  string Class, string method, int userId, string deviceId, string appVersion)
        {
            this.Message = message;
            this.Messagetype = messagetype;
            this.Class = Class;
            this.Method = method;
            // The timestamp is taken here in local time rather than passed in, so it records when
            // the message was filled in.
            this.Messagetime = DateTime.Now;
            this.UserId = userId;
            this.DeviceId = deviceId;
            this.AppVersion = appVersion;
        }
    }
}
