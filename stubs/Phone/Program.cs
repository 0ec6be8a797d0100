// Stands in for the platform head's start (the Android activity): creates the real App, starts it and runs the phone.
using System;
using System.IO;
using Xamarin.Forms;
using BralaVik.Phone.Platform;
using BralaVik.Phone.Screen;
using BralaVik.Services;
using BralaVik.Services.Interfaces;

namespace BralaVik.Phone
{
    public static class Program
    {
        private const string Usage =
            "usage: Phone [--server URL] [--data DIR] [--reset]\n" +
            "  --server URL  the back end the app starts from (kept in the app's settings)\n" +
            "  --data DIR    the phone's storage (default: BRALAVIK_DATA_DIR or ~/.bralavik)\n" +
            "  --reset       start as a fresh install (empties the storage first)\n" +
            "Commands are read from standard input: tap N, type N text, back, a dialog's button,\n" +
            "submit, wait S, screen, items, errors, quit.";

        public static int Main(string[] args)
        {
            string server = null;
            string data = null;
            var reset = false;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--server" when i + 1 < args.Length:
                        server = args[++i];
                        break;
                    case "--data" when i + 1 < args.Length:
                        data = args[++i];
                        break;
                    case "--reset":
                        reset = true;
                        break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }

            data = data ?? Xamarin.Essentials.DeviceStandIn.DataDirectory;
            if (reset && Directory.Exists(data))
            {
                Directory.Delete(data, true);
            }

            PhonePlatform.Init(data);
            PhonePlatform.Loop.UnhandledException += e => Console.Error.WriteLine("[phone] the app threw: " + e);

            if (server != null)
            {
                LocalSettings.ServerUrl = server;
            }
            Console.WriteLine($"[phone] storage {PhonePlatform.DataDirectory}, server {LocalSettings.ServerUrl}");

            var app = new App();
            var console = new PhoneConsole { EchoCommands = Console.IsInputRedirected };
            // The app's pop-up service is a view of its own, shown over whatever page is in front.
            if (DependencyInjectionManager.Resolve<IPopUpService>() is Element popUps)
            {
                console.Printer.Overlays.Add(popUps);
            }

            // What the app reported as errors (kept by the App Center stand-in).
            console.ExtraCommands["errors"] = _ =>
            {
                foreach (var error in Microsoft.AppCenter.Crashes.Crashes.TrackedErrors)
                {
                    Console.WriteLine($"[error] {error.Key?.Message} {error.Key?.InnerException?.Message}".TrimEnd());
                    foreach (var property in error.Value)
                    {
                        Console.WriteLine($"    {property.Key}: {property.Value}");
                    }
                }
            };

            PhonePlatform.Start(app);
            console.Run(Console.In);

            app.SavePropertiesAsync().Wait(TimeSpan.FromSeconds(5));
            Console.WriteLine("[phone] off");
            Console.Out.Flush();
            // Timers and background work of the app end with the program.
            Environment.Exit(0);
            return 0;
        }
    }
}
