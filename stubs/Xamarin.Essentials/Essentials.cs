// Stand-in for Xamarin.Essentials, whose net10.0 build throws for everything the
// app uses: only the members the app calls. The network state is the phone's
// (settable by the host); app package files are read from the Assets folder
// beside the program. Browser and Clipboard keep what the app gave them for the host;
// SecureStorage keeps its values in the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }
    public enum ConnectionProfile { Unknown, Bluetooth, Cellular, Ethernet, WiFi }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
        public static IEnumerable<ConnectionProfile> ConnectionProfiles { get; set; } = new[] { ConnectionProfile.WiFi };
    }

    public static class FileSystem
    {
        public static Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", filename)));
    }

    /// <summary>
    /// The phone's Android release (Android 13 goes with API level 33); the host may set it.
    /// </summary>
    public static class DeviceInfo
    {
        public static Version Version { get; set; } = new Version(13, 0);
    }

    /// <summary>
    /// The phone has no browser: each address the app opens is kept and announced to the host.
    /// </summary>
    public static class Browser
    {
        public static event Action<Uri> Opened;
        public static Uri LastOpened { get; private set; }

        public static Task OpenAsync(string uri)
        {
            LastOpened = new Uri(uri);
            Opened?.Invoke(LastOpened);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The phone's clipboard: the text last copied, announced to the host.
    /// </summary>
    public static class Clipboard
    {
        public static event Action<string> TextSet;
        public static string Text { get; private set; }

        public static Task SetTextAsync(string text)
        {
            Text = text;
            TextSet?.Invoke(text);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The phone's secure storage, which Android keeps encrypted under a key of its keystore: here
    /// a file a key in the app's data folder (MyDocuments, where the database lies).
    /// </summary>
    public static class SecureStorage
    {
        static string FileOf(string key) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ".securestorage", key);

        public static Task<string> GetAsync(string key) =>
            Task.FromResult(File.Exists(FileOf(key)) ? File.ReadAllText(FileOf(key)) : null);

        public static Task SetAsync(string key, string value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileOf(key)));
            File.WriteAllText(FileOf(key), value ?? throw new ArgumentNullException(nameof(value)));
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Nothing to set up on the phone: the members above need no activity.
    /// </summary>
    public static class Platform
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
        }
    }
}
