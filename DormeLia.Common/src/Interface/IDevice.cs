/*
 * Declares a device's identity and push fields: the current and previous device id and push token,
 * advert id, platform, model, OS version, idiom, MAC id, app version and manufacturer.
 */
namespace DormeLia.Common.Interface
{
    public interface IDevice
    {
        int Id { get; set; }

        string DeviceId { get; set; }

        string PushToken { get; set; }

        string PrevPushToken { get; set; }

        string PrevDeviceId { get; set; }

        string AdvertId { get; set; }

        string Platform { get; set; }

        string DeviceModel { get; set; }

        string OsVersion { get; set; }

        Idiom DeviceIdiom { get; set; }

        string MacId { get; set; }

        string AppVersion { get; set; }

        string Manufacturer { get; set; }
    }
}
