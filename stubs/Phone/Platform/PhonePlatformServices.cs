// Stands in for the platform head's Xamarin.Forms platform services (what Forms.Init installs on a phone).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BralaVik.Phone.Platform
{
    /// <summary>
    /// IPlatformServices over the phone's main loop.
    /// </summary>
    public class PhonePlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly MainLoop _loop;
        private readonly string _dataDirectory;

        public PhonePlatformServices(MainLoop loop, string dataDirectory)
        {
            _loop = loop;
            _dataDirectory = dataDirectory;
        }

        /// <summary>
        /// Called by Application.Quit.
        /// </summary>
        public static event Action QuitRequested;

        public bool IsInvokeRequired => !_loop.IsOnLoopThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The theme is always Light in this stub, whatever the host does, unlike the Android head,
        /// which reports Dark when the system's night mode is on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _loop.Post(action);

        public Ticker CreateTicker() => new PhoneTicker(_loop);

        public Assembly[] GetAssemblies()
        {
            // Loads what the program references, so the DependencyService scan sees the app.
            var entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                var seen = new HashSet<string>();
                LoadReferences(entry, seen);
            }
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
        }

        private static void LoadReferences(Assembly assembly, HashSet<string> seen)
        {
            foreach (var name in assembly.GetReferencedAssemblies())
            {
                if (name.Name.StartsWith("System", StringComparison.Ordinal) || name.Name.StartsWith("Microsoft", StringComparison.Ordinal) ||
                    name.Name == "netstandard" || name.Name == "mscorlib" || !seen.Add(name.Name))
                {
                    continue;
                }
                try
                {
                    LoadReferences(Assembly.Load(name), seen);
                }
                catch
                {
                    // Not shipped with the program: nothing to scan.
                }
            }
        }

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                return string.Concat(bytes.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Android's sizes, in device-independent units.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// A rough measure: text is about half its font size wide per character, one line high.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = null;
            double fontSize = 14;
            switch (view)
            {
                case Label label:
                    text = label.Text ?? label.FormattedText?.ToString();
                    fontSize = label.FontSize;
                    break;
                case Button button:
                    text = button.Text;
                    fontSize = button.FontSize;
                    break;
                case Entry entry:
                    text = entry.Text ?? entry.Placeholder;
                    fontSize = entry.FontSize;
                    break;
            }
            if (fontSize <= 0)
            {
                fontSize = 14;
            }
            // The size comes from a character count, not from measuring a native control as the
            // Android head does. For example, 10 characters at font size 14 give a width of
            // max(40, 10 × 14 × 0.5) = 70 and a height of 19.6. Under a width constraint of 50
            // that text wraps to ceil(70 / 50) = 2 lines, which gives 50 wide and 39.2 high. A
            // view other than Label, Button or Entry counts as 4 characters at 14, which comes to
            // the 40 minimum.
            var width = Math.Max(40, (text?.Length ?? 4) * fontSize * 0.5);
            var lineHeight = fontSize * 1.4;
            var height = lineHeight;
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
            {
                height = Math.Ceiling(width / widthConstraint) * lineHeight;
                width = widthConstraint;
            }
            return new SizeRequest(new Size(width, height), new Size(Math.Min(width, 40), lineHeight));
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new PhoneIsolatedStorage(Path.Combine(_dataDirectory, "isolated"));

        public void OpenUriAction(Uri uri)
        {
            // The address is only printed and no app opens, unlike Device.OpenUri on Android,
            // which starts a view intent for it.
            Console.WriteLine($"[phone] opens {uri}");
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            var running = 0;
            timer = new Timer(_ =>
            {
                // One tick at a time: a slow callback delays the next instead of stacking them.
                if (Interlocked.Exchange(ref running, 1) == 1)
                {
                    return;
                }
                _loop.Post(() =>
                {
                    bool again;
                    try
                    {
                        again = callback();
                    }
                    finally
                    {
                        Interlocked.Exchange(ref running, 0);
                    }
                    if (!again)
                    {
                        timer.Dispose();
                    }
                });
            }, null, interval, interval);
        }

        public void QuitApplication()
        {
            Console.WriteLine("[phone] the app quits");
            QuitRequested?.Invoke();
        }
    }

    /// <summary>
    /// The animation ticker: signals about every 16 ms on the main loop while animations run.
    /// </summary>
    public class PhoneTicker : Ticker
    {
        private readonly MainLoop _loop;
        private Timer _timer;
        private int _queued;

        public PhoneTicker(MainLoop loop)
        {
            _loop = loop;
        }

        protected override void EnableTimer()
        {
            _timer?.Dispose();
            _timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref _queued, 1) == 1)
                {
                    return;
                }
                _loop.Post(() =>
                {
                    Interlocked.Exchange(ref _queued, 0);
                    SendSignals();
                });
            }, null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>
    /// A 1080 x 2340 phone at 2.625 pixels per unit, held upright.
    /// </summary>
    public class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// These sizes are fixed in this stub, unlike Android, where Device.Info reads the real
        /// display's metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2340);

        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 2340 / ScalingFactor);

        public override double ScalingFactor => 2.625;
    }

    /// <summary>
    /// The platform's system styles: none beyond Xamarin.Forms' own.
    /// </summary>
    public class PhoneSystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// The dictionary is empty here, so Device.Styles keys such as BodyStyle or TitleStyle find
        /// no style. The Android head fills those keys from the native theme.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Isolated storage under a folder of the phone's data directory.
    /// </summary>
    public class PhoneIsolatedStorage : IIsolatedStorageFile
    {
        private readonly string _root;

        public PhoneIsolatedStorage(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        private string Full(string path) => Path.Combine(_root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
