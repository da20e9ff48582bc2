using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DormeLia.Common.Model;
using SQLite;
using Xunit;

namespace DormeLia.Tests
{
    /// <summary>
    /// The app's start as Android does it: the stand-in phone (its own process) creates the app's
    /// MainApp and MainActivity and calls OnCreate.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void NewInstall_StartsWithDatabaseUserAndLoginPage()
        {
            var data = Path.Combine(Path.GetTempPath(), "dormelia-start-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Phone.dll"));
            start.ArgumentList.Add(data);

            string output;
            using (var phone = Process.Start(start))
            {
                phone.StandardInput.WriteLine("screen");
                phone.StandardInput.WriteLine("quit");
                output = phone.StandardOutput.ReadToEnd();
                Assert.True(phone.WaitForExit(60000), output);
                Assert.Equal(0, phone.ExitCode);
            }

            Assert.Contains("phone: app started", output);
            Assert.Contains("[LoginPage]", output);
            using (var db = new SQLiteConnection(Path.Combine(data, "Documents", "GeoTracker"), true))
            {
                Assert.Single(db.Table<User>().ToList());
                var device = db.Table<Device>().Single();
                Assert.Equal(File.ReadAllText(Path.Combine(data, "Documents", ".appid")), device.DeviceId);
                Assert.Equal("Android", device.Platform);
            }
        }
    }
}
