// Stand-in for the Xam.Plugin.DeviceInfo package (not served for this framework):
// only the members the app calls. The device is the phone the host set up: the Android
// release of Xamarin.Essentials' DeviceInfo, the model and maker of Android's Build. The app
// id is kept in a file in the app's data folder (where the database lives), so it stays the
// same across starts.
using System;
using System.IO;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Idiom { Unknown, Car, Desktop, Phone, Tablet, TV, Watch }
    public enum Platform { Unknown, Android, iOS }
}

namespace Plugin.DeviceInfo
{
    public class CrossDeviceInfo
    {
        public static CrossDeviceInfo Current { get; } = new CrossDeviceInfo();

        public string Id { get; private set; }
        public string Model => Android.OS.Build.Model;
        public string Manufacturer => Android.OS.Build.Manufacturer;
        public string Version => Xamarin.Essentials.DeviceInfo.Version.ToString();
        public Version VersionNumber => Xamarin.Essentials.DeviceInfo.Version;
        public Platform Platform => Platform.Android;
        public Idiom Idiom => Idiom.Phone;
        public string AppVersion => typeof(CrossDeviceInfo).Assembly.GetName().Version.ToString();

        public string GenerateAppId(bool usingPhoneId = false, string prefix = null, string suffix = null)
        {
            lock (this)
                return GenerateAppIdOnce(prefix, suffix);
        }

        string GenerateAppIdOnce(string prefix, string suffix)
        {
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ".appid");
            if (File.Exists(file))
            {
                Id = File.ReadAllText(file).Trim();
            }
            else
            {
                Id = prefix + Guid.NewGuid().ToString("N") + suffix;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, Id);
            }
            return Id;
        }
    }
}
