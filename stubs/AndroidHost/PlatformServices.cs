// Stand-in for the Android phone: the Xamarin.Forms platform services that the Android host
// would give, with one main thread that runs the app's UI work. Not a renderer of any kind.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidHost
{
    /// <summary>
    /// The phone's main thread: a queue of actions run one at a time, with a
    /// SynchronizationContext so that awaits in the pages continue on it.
    /// </summary>
    public class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        public Thread Thread { get; }
        public DateTime LastActivity { get; private set; } = DateTime.UtcNow;
        public bool Busy => queue.Count > 0 || running;
        public event Action AfterEach;
        public event Action<Exception> Crashed;
        volatile bool running;

        public MainThread()
        {
            Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                running = true;
                try { action(); AfterEach?.Invoke(); }
                catch (Exception ex) { Crashed?.Invoke(ex); }
                running = false;
                LastActivity = DateTime.UtcNow;
            }
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public void Post(Action action) => queue.Add(action);

        /// <summary>
        /// Runs the function on the main thread and waits for its result.
        /// </summary>
        public T Invoke<T>(Func<T> func)
        {
            if (Thread.CurrentThread == Thread) return func();
            var done = new TaskCompletionSource<T>();
            queue.Add(() => { try { done.SetResult(func()); } catch (Exception ex) { done.SetException(ex); } });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return 0; });

        /// <summary>
        /// Waits until the main thread has had nothing to do for a moment.
        /// </summary>
        public void Settle(int quietMilliseconds = 250)
        {
            while (Busy || (DateTime.UtcNow - LastActivity).TotalMilliseconds < quietMilliseconds)
                Thread.Sleep(25);
        }
    }

    public class PlatformServices : IPlatformServices, ISystemResourcesProvider
    {
        readonly MainThread main;
        readonly Assembly[] assemblies;
        readonly string storeFolder;

        public PlatformServices(MainThread main, Assembly[] assemblies, string storeFolder)
        {
            this.main = main;
            this.assemblies = assemblies;
            this.storeFolder = storeFolder;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != main.Thread;
        /// <summary>
        /// The theme is always Light here, whatever the device setting is, whereas on Android it
        /// follows that setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => main.Post(action);

        public Ticker CreateTicker() => new TimerTicker(main);

        public Assembly[] GetAssemblies() => assemblies;

        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 12,
            NamedSize.Large => 20,
            NamedSize.Title => 24,
            _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(storeFolder);

        /// <summary>
        /// The URI is only printed here, whereas on Android it is opened in the browser or in
        /// another app that handles it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[browser] " + uri);

        /// <summary>
        /// Runs the callback on the main thread after each interval while it returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => main.Post(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// Every view measures 100 by 20 here, whatever its content, whereas Android measures the
        /// native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

        /// <summary>
        /// The dictionary is empty here, whereas on Android it holds the system text styles behind
        /// the Device.Styles keys.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        class TimerTicker : Ticker
        {
            readonly MainThread main;
            Timer timer;

            public TimerTicker(MainThread main) => this.main = main;

            protected override void EnableTimer() =>
                timer = new Timer(_ => main.Post(() => SendSignals()), null, 16, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }

        /// <summary>
        /// The application's own storage, a folder on this machine.
        /// </summary>
        class FolderStore : IIsolatedStorageFile
        {
            readonly string root;

            public FolderStore(string root) => this.root = root;

            string Full(string path) => Path.Combine(root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
