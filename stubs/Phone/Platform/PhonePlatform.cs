// Stands in for the platform head's start-up (Forms.Init and the activity): sets Xamarin.Forms up with no platform.
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using BralaVik.Phone.Screen;

namespace BralaVik.Phone.Platform
{
    /// <summary>
    /// The phone's platform part. Init sets up Xamarin.Forms on the calling thread, which becomes
    /// the main (UI) thread; then pump <see cref="Loop"/> to let the app run.
    /// </summary>
    public static partial class PhonePlatform
    {
        private static bool _formsReady;

        public static MainLoop Loop { get; private set; }

        public static Dialogs Dialogs { get; private set; }

        public static PageLifecycle Lifecycle { get; private set; }

        public static PhoneBrowser Browser { get; private set; }

        public static string DataDirectory { get; private set; }

        /// <summary>
        /// Set when the app asked to end (CloseApplication or Application.Quit).
        /// </summary>
        public static bool QuitRequested { get; private set; }

        /// <summary>
        /// Raised when the app asks to end.
        /// </summary>
        public static event Action Quitting;

        /// <summary>
        /// Sets up the platform with the app's data in <paramref name="dataDir"/> (created when
        /// missing). Safe to call again, for example from several tests: the services stay, the
        /// data directory and the open dialogs are renewed.
        /// </summary>
        public static void Init(string dataDir)
        {
            DataDirectory = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDirectory);
            QuitRequested = false;

            // The device's folders, read by the Xamarin.Essentials stand-in (app data in data/).
            Environment.SetEnvironmentVariable("BRALAVIK_DATA_DIR", DataDirectory);
            PropertiesStore.FilePath = Path.Combine(DataDirectory, "data", "properties.json");

            if (Loop == null)
            {
                Loop = new MainLoop();
            }
            Loop.Attach();

            if (!_formsReady)
            {
                Device.PlatformServices = new PhonePlatformServices(Loop, DataDirectory);
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlowDirection(FlowDirection.LeftToRight);
                DependencyService.Register<ISystemResourcesProvider, PhoneSystemResourcesProvider>();
                DependencyService.Register<IDeserializer, PropertiesStore>();

                Dialogs = new Dialogs();
                Dialogs.Subscribe();
                Lifecycle = new PageLifecycle();
                Browser = new PhoneBrowser(Loop);
                Loop.WorkDone += Lifecycle.Update;
                PhonePlatformServices.QuitRequested += RequestQuit;
                _formsReady = true;
            }
            else
            {
                Dialogs.Clear();
                Lifecycle.Reset();
            }

            RegisterAppServices();
        }

        /// <summary>
        /// The app's own platform services (PlatformServices.cs), registered as a platform head does.
        /// </summary>
        static partial void RegisterAppServices();

        /// <summary>
        /// The app asks to end: the phone closes it.
        /// </summary>
        public static void RequestQuit()
        {
            QuitRequested = true;
            Quitting?.Invoke();
        }

        /// <summary>
        /// Starts the app as a platform head does: its first page appears, then SendStart. Pump
        /// <see cref="Loop"/> afterwards to let the start run.
        /// </summary>
        public static void Start(Application app)
        {
            Lifecycle.Update();
            app.SendStart();
            Lifecycle.Update();
        }
    }
}
