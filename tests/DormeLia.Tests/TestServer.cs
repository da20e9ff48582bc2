using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DormeLia.ApiServer;
using Microsoft.Extensions.DependencyInjection;

namespace DormeLia.Tests
{
    /// <summary>
    /// The study server replacement (stubs/ApiServer) for this test process, on a free loopback
    /// port. The port is chosen and written into the output's Assets/settings.json by TestApp's
    /// module initializer, before ApiConnection can read and cache that file; the server itself
    /// starts in this process on the first EnsureStartedAsync, so it ends with the process.
    /// </summary>
    public static class TestServer
    {
        /// <summary>Users of stubs/ApiServer/apiserver.data.json.</summary>
        public const string Participant = "anna";
        public const string ParticipantPassword = "anna-pw";
        public const string SecondParticipant = "ben";
        public const string SecondParticipantPassword = "ben-pw";
        public const string Admin = "admin";
        public const string AdminPassword = "admin-pw";
        public const string InactiveUser = "carla";
        public const string InactiveUserPassword = "carla-pw";

        /// <summary>The client id and secret of settings.json.</summary>
        public const string ClientId = "dormelia.app";
        public const string ClientSecret = "dormelia-secret";

        private static readonly object Gate = new object();
        private static Task _started;

        public static int Port { get; private set; }

        /// <summary>What the running server holds (users, tokens, uploads).</summary>
        public static StudyStore Store { get; private set; }

        public static string BaseUrl => $"http://127.0.0.1:{Port}";

        /// <summary>
        /// Picks a free port and points the output's settings.json at it.
        /// </summary>
        internal static void ChoosePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var settings = Path.Combine(AppContext.BaseDirectory, "Assets", "settings.json");
            if (File.Exists(settings))
            {
                File.WriteAllText(settings, Regex.Replace(File.ReadAllText(settings), @"http://127\.0\.0\.1:\d+", BaseUrl));
            }
        }

        public static Task EnsureStartedAsync()
        {
            lock (Gate)
            {
                return _started ??= StartAsync();
            }
        }

        private static async Task StartAsync()
        {
            var app = ServerApp.Create(new[] { "--urls", BaseUrl });
            await app.StartAsync();
            Store = app.Services.GetRequiredService<StudyStore>();
        }
    }
}
