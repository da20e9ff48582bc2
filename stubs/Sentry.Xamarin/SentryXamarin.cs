// Stand-in for Sentry.Xamarin (its Xamarin/Android build can't be had here): Init and the
// Forms integration do nothing, since crash reports would go to a service that can't be
// reached. SentrySdk itself is the real Sentry package, left uninitialised.
using System;

namespace Sentry
{
    public class SentryXamarinOptions
    {
        public string Dsn { get; set; }
        public bool Debug { get; set; }
        public double? TracesSampleRate { get; set; }
    }

    public static class SentryXamarin
    {
        /// <summary>Lets the app fill its options, then sends nothing anywhere.</summary>
        public static void Init(Action<SentryXamarinOptions> configure) => configure?.Invoke(new SentryXamarinOptions());
    }

    public static class SentryXamarinOptionsExtensions
    {
        public static void AddXamarinFormsIntegration(this SentryXamarinOptions options) { }
    }
}
