/*
 * Exposes one shared set of device and app details taken from the platform's IAppInfo
 * implementation, resolved through the Xamarin.Forms DependencyService. GetInstance builds the
 * object on first use. The constructor reads every string property once, so later reads return
 * those stored values. CheckSystemVersion still calls the platform object on each use.
 */
using Xamarin.Forms;

namespace BralaVik.Services
{
    public class AppInfo : IAppInfo
    {
        private static AppInfo _instance;

        private AppInfo()
        {
            // The platform implementation must be registered with DependencyService before the
            // first GetInstance call, since every property below is read from it.
            IAppInfo appInfo = DependencyService.Get<IAppInfo>();

            AppInfoPlatform = appInfo;
            DeviceId = appInfo.DeviceId;
            PackageName = appInfo.PackageName;
            AppVersionName = appInfo.AppVersionName;
            DeviceModel = appInfo.DeviceModel;
            AppInfoString = appInfo.AppInfoString;
            EncryptionString = appInfo.EncryptionString;
            OSVersion = appInfo.OSVersion;
            DeviceUserName = appInfo.DeviceUserName;
        }

        /// <summary>
        /// Lazily creates the single instance on first call and returns that same object
        /// afterwards; no lock is taken here.
        /// </summary>
        public static AppInfo GetInstance()
        {
            if (_instance == null)
            {
                _instance = new AppInfo();
            }

            return _instance;
        }

        private IAppInfo AppInfoPlatform { get; }

        public string DeviceId { get; }
        
        public string PackageName { get; }

        public string AppVersionName { get; }

        public string DeviceModel { get; }

        public string AppInfoString { get; }

        public string EncryptionString { get; }

        public string OSVersion { get; }

        public string DeviceUserName { get; }

        public bool CheckSystemVersion(int major, int minor)
        {
            return AppInfoPlatform.CheckSystemVersion(major, minor);
        }
    }
}
