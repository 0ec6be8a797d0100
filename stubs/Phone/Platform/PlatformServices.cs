// Stands in for the platform head's own services that the app fetches with DependencyService (and the screenshot manager).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;
using BralaVik.Helpers;
using BralaVik.Phone.Screen;
using BralaVik.Security;
using BralaVik.Services;

namespace BralaVik.Phone.Platform
{
    public static partial class PhonePlatform
    {
        static partial void RegisterAppServices()
        {
            Xamarin.Essentials.DeviceStandIn.DataDirectory = DataDirectory;
            Xamarin.Essentials.DeviceStandIn.AppVersion = PhoneAppInfo.Version;

            DependencyService.RegisterSingleton<IAppInfo>(new PhoneAppInfo(DataDirectory));
            DependencyService.Register<IHardwareSecurity, PhoneHardwareSecurity>();
            DependencyService.Register<IApplicationUtilities, PhoneApplicationUtilities>();
            DependencyService.Register<IFileHelper, PhoneFileHelper>();
            DependencyService.Register<IAppRating, PhoneAppRating>();
            SessionInfo.ScreenshotManager = new PhoneScreenshotManager();

            // The head's exception reporter, handing the app's own handler the exceptions its
            // safety wrapper swallows.
            GlobalExceptionReporter.Initialise(new PhoneExceptionReporter());
            GlobalExceptionReporter.Instance.AppExceptionHandler = App.handleException;
        }
    }

    /// <summary>
    /// Receives the exceptions nothing caught: on the main loop, on other threads, and in tasks
    /// nobody awaited.
    /// </summary>
    public class PhoneExceptionReporter : GlobalExceptionReporter
    {
        public override void Attach()
        {
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
            PhonePlatform.Loop.UnhandledException += OnMainLoopException;
        }

        public override void Detach()
        {
            AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
            TaskScheduler.UnobservedTaskException -= OnUnobservedTaskException;
            PhonePlatform.Loop.UnhandledException -= OnMainLoopException;
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception exception)
            {
                Receive(exception, true);
            }
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Receive(e.Exception, true);
        }

        private void OnMainLoopException(Exception exception)
        {
            Receive(exception, true);
        }
    }

    /// <summary>
    /// The app and the phone it runs on. The device id and the encryption string are made on the
    /// first run and kept in device.json in the phone's data directory.
    /// </summary>
    public class PhoneAppInfo : IAppInfo
    {
        public const int OSMajor = 13;
        public const int OSMinor = 0;

        public static string Version
        {
            get
            {
                var version = typeof(App).Assembly.GetName().Version ?? new Version(1, 0, 0);
                return $"{version.Major}.{version.Minor}.{Math.Max(0, version.Build)}";
            }
        }

        private class Identity
        {
            public string DeviceId { get; set; }
            public string EncryptionString { get; set; }
        }

        public PhoneAppInfo(string dataDirectory)
        {
            var file = Path.Combine(dataDirectory, "device.json");
            Identity identity = null;
            if (File.Exists(file))
            {
                try
                {
                    identity = JsonSerializer.Deserialize<Identity>(File.ReadAllText(file));
                }
                catch (JsonException)
                {
                    identity = null;
                }
            }
            if (identity?.DeviceId == null || identity.EncryptionString == null)
            {
                identity = new Identity
                {
                    DeviceId = Guid.NewGuid().ToString("N").Substring(0, 16),
                    EncryptionString = Guid.NewGuid().ToString("N").Substring(0, 16),
                };
                File.WriteAllText(file, JsonSerializer.Serialize(identity));
            }
            DeviceId = identity.DeviceId;
            EncryptionString = identity.EncryptionString;
        }

        public string DeviceId { get; }

        public string PackageName => "com.bralavik.app";

        public string AppVersionName => Version;

        public string DeviceModel => "Pixel 7";

        public string AppInfoString => $"{PackageName} {AppVersionName} ({Device.RuntimePlatform} {OSVersion}; {DeviceModel})";

        public string EncryptionString { get; }

        public string OSVersion => $"{OSMajor}.{OSMinor}";

        public string DeviceUserName => "Phone";

        public bool CheckSystemVersion(int major, int minor)
        {
            return OSMajor > major || OSMajor == major && OSMinor >= minor;
        }
    }

    /// <summary>
    /// This phone is neither jail-broken nor an emulator.
    /// </summary>
    public class PhoneHardwareSecurity : IHardwareSecurity
    {
        public bool IsJailBreaked() => false;

        public bool IsInEmulator() => false;
    }

    /// <summary>
    /// Closing the app ends the program.
    /// </summary>
    public class PhoneApplicationUtilities : IApplicationUtilities
    {
        public void CloseApplication()
        {
            Console.WriteLine("[phone] the app closes");
            PhonePlatform.RequestQuit();
        }
    }

    /// <summary>
    /// Files on this phone are not backed up anywhere, so there is nothing to exclude.
    /// </summary>
    public class PhoneFileHelper : IFileHelper
    {
        public void SkipAllFileBackup()
        {
        }
    }

    /// <summary>
    /// Rating opens the store's review sheet.
    /// </summary>
    public class PhoneAppRating : IAppRating
    {
        public void RateApp()
        {
            Console.WriteLine("[phone] opens the store's rating sheet for com.bralavik.app");
        }
    }

    /// <summary>
    /// A screenshot is the screen's text drawn into a PNG.
    /// </summary>
    public class PhoneScreenshotManager : IScreenshotManager
    {
        public Task<byte[]> CaptureAsync()
        {
            var printer = new ScreenPrinter(PhonePlatform.Dialogs, PhonePlatform.Browser);
            return Task.FromResult(Draw(printer.Capture().Text));
        }

        public Task<byte[]> CaptureAsync(View view)
        {
            var printer = new ScreenPrinter(PhonePlatform.Dialogs, PhonePlatform.Browser);
            return Task.FromResult(Draw(printer.TextOf(view)));
        }

        private static byte[] Draw(string text)
        {
            var lines = (text ?? "").TrimEnd('\n').Split('\n');
            const float lineHeight = 20;
            var width = 1080;
            var height = (int)Math.Max(200, 40 + lines.Length * lineHeight);
            using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
            using (var paint = new SKPaint { Color = SKColors.Black, TextSize = 16, IsAntialias = true })
            {
                var canvas = surface.Canvas;
                canvas.Clear(SKColors.White);
                var y = 30f;
                foreach (var line in lines)
                {
                    canvas.DrawText(line, 20, y, paint);
                    y += lineHeight;
                }
                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                {
                    return data.ToArray();
                }
            }
        }
    }
}
