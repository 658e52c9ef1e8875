// The start that stands in for the phone platform: Xamarin.Forms' platform services and the app's platform classes.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LandeVel.DependencyServices;
using LandeVel.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LandeVel.Host
{
    /// <summary>Device.PlatformServices of an Android phone, on the host's main loop.</summary>
    sealed class PlatformServices : IPlatformServices
    {
        /// <summary>
        /// One HttpClient is shared by every PlatformServices instance, and GetStreamAsync is its
        /// only user.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// The loop that defines the main thread, receives posted actions and runs timers; the
        /// ticker and StartTimer use the same loop.
        /// </summary>
        readonly MainLoop _loop;
        /// <summary>
        /// Root folder for the application store, which lives in its "store" subfolder.
        /// </summary>
        readonly string _dataFolder;

        public PlatformServices(MainLoop loop, string dataFolder)
        {
            _loop = loop;
            _dataFolder = dataFolder;
        }

        /// <summary>
        /// True whenever the caller is not on the loop's thread, so Forms posts its work through
        /// BeginInvokeOnMainThread instead of running it directly.
        /// </summary>
        public bool IsInvokeRequired => !_loop.IsMainThread;

        /// <summary>
        /// Reporting Android makes Device.RuntimePlatform checks and OnPlatform values take their
        /// Android branch.
        /// </summary>
        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The theme is fixed at light, whatever the host's own setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _loop.Post(action);

        /// <summary>
        /// Each ticker posts its signals to this same loop, so animations step on the main thread.
        /// </summary>
        public Ticker CreateTicker() => new LoopTicker(_loop);

        /// <summary>The app's assembly, the packages and stand-ins it references, and the host.</summary>
        public Assembly[] GetAssemblies()
        {
            // Each referenced assembly is loaded by name, and the app's and the host's assemblies
            // are added; Distinct keeps each one once, and a referenced assembly that cannot be
            // loaded makes the whole call throw.
            var app = typeof(App).Assembly;
            return app.GetReferencedAssemblies().Select(Assembly.Load)
                .Concat(new[] { app, typeof(PlatformServices).Assembly }).Distinct().ToArray();
        }

        /// <summary>
        /// GetHash also uses MD5, so both methods return the same string for the same input.
        /// </summary>
        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            // MD5 gives 16 bytes, and each byte becomes two lowercase hex digits ("x2", so byte 10
            // becomes "0a"), for 32 characters in all.
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        /// <summary>Android's sizes for the named font sizes.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // The sizes are fixed; targetElementType and useOldSizes do not change them.
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                // Default and any other value get 14, the same as Small.
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gets Color.Default.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// The cancellation token is passed straight to the shared client.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Each call returns a new FolderStore on the same folder, so all of them see the same
        /// files; the folder is created only when a directory is made or a file is opened.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(Path.Combine(_dataFolder, "store"));

        /// <summary>
        /// The URI is only written to the console; nothing is opened.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[browser] {uri}");

        /// <summary>
        /// Scheduling and repeating are left to the loop's StartTimer.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) => _loop.StartTimer(interval, callback);

        /// <summary>
        /// Only prints; the process keeps running.
        /// </summary>
        public void QuitApplication() => Console.WriteLine("[quit]");

        /// <summary>
        /// Every native measurement is 0 by 0.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
    }

    /// <summary>The animation ticker: signals every 16 ms on the main loop while animations run.</summary>
    sealed class LoopTicker : Ticker
    {
        readonly MainLoop _loop;
        /// <summary>
        /// Null while the ticker is disabled.
        /// </summary>
        Timer _timer;

        public LoopTicker(MainLoop loop) => _loop = loop;

        /// <summary>
        /// The thread-pool timer fires after 16 ms and then every 16 ms; each tick posts
        /// SendSignals to the loop, so signals reach animations on the main thread.
        /// </summary>
        protected override void EnableTimer() => _timer = new Timer(_ => _loop.Post(() => SendSignals(-1)), null, 16, 16);

        protected override void DisableTimer()
        {
            // The null check lets DisableTimer run even when the timer was never enabled.
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>The phone's screen: 360 x 640 points at 3 pixels each.</summary>
    sealed class PhoneInfo : DeviceInfo
    {
        /// <summary>
        /// 1080 by 1920 is the scaled size, 360 by 640, times the factor of 3.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    /// <summary>The application store (Application.Properties, image cache) as a folder.</summary>
    sealed class FolderStore : IIsolatedStorageFile
    {
        /// <summary>
        /// The paths that callers pass are taken as relative to this folder.
        /// </summary>
        readonly string _root;

        public FolderStore(string root) => _root = root;

        string Full(string path) => Path.Combine(_root, path);

        public Task CreateDirectoryAsync(string path)
        {
            // CreateDirectory also makes any missing parent folders and does nothing if the folder
            // already exists.
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        /// <summary>
        /// The file system calls run synchronously, and their results are wrapped in completed
        /// tasks.
        /// </summary>
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        /// <summary>
        /// Without a share mode, others may still read the file while it is open.
        /// </summary>
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            // The parent folder is made first, so a create mode works for a file in a subfolder
            // that does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            // The caller owns the returned stream and must dispose it.
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    /// <summary>The platform's system styles: none are used by the app.</summary>
    sealed class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Each call returns a new, empty dictionary.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The database file in the data folder.</summary>
    sealed class DbConfig : IDbConfig
    {
        /// <summary>
        /// The path is built once, from the data folder given at construction.
        /// </summary>
        public DbConfig(string dataFolder) => DBPath = Path.Combine(dataFolder, "landevel.db3");

        public string DBPath { get; }
    }

    /// <summary>The folder holding style.css and style_dark.css, next to the host.</summary>
    sealed class BaseUrl : IBaseUrl
    {
        /// <summary>
        /// The trailing separator lets a file name be appended directly, as in "www/" +
        /// "style.css".
        /// </summary>
        public string Get() => Path.Combine(AppContext.BaseDirectory, "www") + Path.DirectorySeparatorChar;
    }

    /// <summary>The status bar: says which theme it was given.</summary>
    sealed class StatusBarThemeService : IStatusBarThemeService
    {
        /// <summary>
        /// Only prints the theme.
        /// </summary>
        public void SetStatusBarTheme(Theme theme) => Console.WriteLine($"[status bar] {theme}");
    }
}
