// Stand-in for Xamarin.Forms.Platform.Android (the Forms platform for Android, which needs
// the Android workload): Forms.Init and FormsAppCompatActivity as the app head calls them.
// Forms runs headless: pages are created, bound and navigated as on a phone, with nothing
// drawn. The host (the stand-in phone or a test) runs the main thread's queue.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    /// <summary>
    /// Starts Forms for the activity: platform services and system resources.
    /// </summary>
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// The activity Forms was started for.
        /// </summary>
        public static global::Android.Content.Context Context { get; private set; }

        /// <summary>
        /// The calling thread becomes the main (UI) thread, as Init runs in the activity's OnCreate.
        /// </summary>
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            MainLooper.Prepare();
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The main thread's work queue (Android's main Looper). Device.BeginInvokeOnMainThread and
    /// timers post here; whichever thread runs the queue is the main thread while it runs, with a
    /// SynchronizationContext that brings awaits back to the queue.
    /// </summary>
    public static class MainLooper
    {
        static readonly System.Collections.Concurrent.BlockingCollection<Action> Queue = new System.Collections.Concurrent.BlockingCollection<Action>();
        static readonly LooperContext Context = new LooperContext();

        public static Thread MainThread { get; private set; }

        public static bool IsMainThread => Thread.CurrentThread == MainThread;

        public static void Post(Action action) => Queue.Add(action);

        internal static void Prepare() => MainThread = Thread.CurrentThread;

        /// <summary>
        /// Runs queued work on the calling thread until done() is true or the timeout passes;
        /// returns done(). An exception thrown by queued work ends the run with that exception.
        /// </summary>
        public static bool RunUntil(Func<bool> done, TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            var previousContext = SynchronizationContext.Current;
            MainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(Context);
            try
            {
                while (true)
                {
                    while (Queue.TryTake(out var pending))
                        pending();
                    if (done())
                        return true;
                    var left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        return false;
                    if (Queue.TryTake(out var next, left < TimeSpan.FromMilliseconds(20) ? left : TimeSpan.FromMilliseconds(20)))
                        next();
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
            }
        }

        /// <summary>
        /// Runs queued work on the calling thread until the token is cancelled.
        /// </summary>
        public static void Loop(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
                RunUntil(() => token.IsCancellationRequested, TimeSpan.FromHours(1));
        }

        class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLooper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    MainLooper.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>
    /// Device services of a phone without a screen: the main-thread queue, timers, named font
    /// sizes, hashes, and web streams.
    /// </summary>
    public class HeadlessPlatformServices : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Raised for Device.OpenUri and Application.Quit, which a phone hands to the system.
        /// </summary>
        public static event Action<Uri> UriOpened;
        public static event Action QuitRequested;

        public bool IsInvokeRequired => !MainLooper.IsMainThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLooper.Post(action);

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Android's text sizes in scaled pixels.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 14;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on the headless platform.");

        public void OpenUriAction(Uri uri) => UriOpened?.Invoke(uri);

        public void QuitApplication() => QuitRequested?.Invoke();

        /// <summary>
        /// Nothing is drawn, so a native view takes no room.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        /// <summary>
        /// Runs the callback on the main thread after each interval while it returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainLooper.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
                else
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
            }), null, interval, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>
    /// Animation frames, about 60 a second, delivered on the main thread.
    /// </summary>
    class HeadlessTicker : Ticker
    {
        Timer _timer;

        protected override void EnableTimer() =>
            _timer = new Timer(_ => MainLooper.Post(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>
    /// The system styles Application merges below the app's own resources; the app defines all
    /// it uses itself.
    /// </summary>
    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
