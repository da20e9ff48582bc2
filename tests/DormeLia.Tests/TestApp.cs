using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The parts keep static state (one database connection, the logged-in user, the
// token), so all tests run one after another in one process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DormeLia.Tests
{
    /// <summary>
    /// The app's data folder for this test run: HOME points at a new temporary folder,
    /// so MyDocuments (where the app keeps its database and device id) lies inside it.
    /// </summary>
    public static class TestApp
    {
        public static string DataFolder { get; private set; }

        [ModuleInitializer]
        internal static void Init()
        {
            var home = Path.Combine(Path.GetTempPath(), "dormelia-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("HOME", home);
            DataFolder = Path.Combine(home, "Documents");
            Directory.CreateDirectory(DataFolder);
            // Before any test: ApiConnection reads settings.json once per process.
            TestServer.ChoosePort();
        }
    }
}
