// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: installs the platform services that a
// real Android head installs, with the app's UI thread as one queue drained on one thread.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly object s_lock = new object();

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Both arguments are ignored here, while the Xamarin.Forms Init keeps the activity as the
        /// context that renderers and services use.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            lock (s_lock)
            {
                if (IsInitialized) return;
                Device.PlatformServices = new AndroidPlatformServices();
                Device.Info = new AndroidDeviceInfo();
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                IsInitialized = true;
            }
        }
    }

    /// <summary>
    /// The app's main thread: actions posted here run one at a time, in order, on one thread,
    /// with a SynchronizationContext installed so that an await resumes on it.
    /// </summary>
    public static class UiThread
    {
        static readonly BlockingCollection<Action> s_queue = new BlockingCollection<Action>();
        static readonly Thread s_thread;

        static UiThread()
        {
            s_thread = new Thread(Run) { IsBackground = true, Name = "main" };
            s_thread.Start();
        }

        public static bool IsCurrent => Thread.CurrentThread == s_thread;

        /// <summary>Called with every exception that an action on the UI thread lets escape.</summary>
        public static event Action<Exception> UnhandledException;

        public static void Post(Action action) => s_queue.Add(action);

        /// <summary>Runs the function on the UI thread and waits for its result.</summary>
        public static T Invoke<T>(Func<T> function)
        {
            if (IsCurrent) return function();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(function()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public static void Invoke(Action action) => Invoke(() => { action(); return true; });

        static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext());
            foreach (var action in s_queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e)
                {
                    var handler = UnhandledException;
                    if (handler == null) Console.Error.WriteLine("Unhandled exception on the UI thread: " + e);
                    else handler(e);
                }
            }
        }

        class UiSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiThread.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => UiThread.Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !UiThread.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// This is always Light here, whereas Xamarin.Forms reads the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => UiThread.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => UiThread.Post(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>
        /// This throws here, whereas Xamarin.Forms returns an Android ticker that drives
        /// animations.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException("No animations without a renderer");

        public string GetHash(string input) =>
            Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => GetHash(input);

        /// <summary>
        /// Every named size gives 14 here, whereas Xamarin.Forms picks a different size for each
        /// NamedSize.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            throw new NotSupportedException("No network streams on the device stand-in");

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("No isolated storage on the device stand-in");

        public void OpenUriAction(Uri uri) => Console.WriteLine("[device] open " + uri);

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// Every view measures as zero here, whereas Xamarin.Forms measures the native view within
        /// the constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(0, 0));
    }

    class AndroidDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// These sizes are fixed here, whereas Xamarin.Forms reads the display's metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
