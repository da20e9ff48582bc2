/*
 * SQLite row describing the user's device: its identifiers, platform, model, OS and app versions
 * and form factor. It also holds the current and previous push token and device id.
 */
using DormeLia.Common.Interface;
using SQLite;

namespace DormeLia.Common.Model
{
    public class Device : IDevice
    {
        /// <summary>
        /// Id is assigned by SQLite on insert; DeviceId is a separate plain column.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string DeviceId { get; set; }
        public string AdvertId { get; set; }
        public string Platform { get; set; }
        public string DeviceModel { get; set; }
        public string OsVersion { get; set; }
        public Idiom DeviceIdiom { get; set; }
        public string MacId { get; set; }
        public string PushToken { get; set; }
        public string PrevPushToken { get; set; }
        public string PrevDeviceId { get; set; }
        public string AppVersion { get; set; }
        public string Manufacturer { get; set; }
    }
}
