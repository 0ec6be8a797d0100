// Stands in for Xamarin.Essentials.VersionTracking: the versions launched so far, kept in Preferences.
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        const string VersionsKey = "VersionTracking.Versions";
        const char Separator = '|';

        static readonly object Gate = new object();
        static bool _tracked;
        static bool _isFirstLaunchEver;
        static bool _isFirstLaunchForCurrentVersion;
        static string _currentVersion;
        static string _previousVersion;

        /// <summary>Records this launch; later calls in the same run change nothing.</summary>
        public static void Track()
        {
            lock (Gate)
            {
                if (_tracked)
                    return;
                _tracked = true;

                var stored = Preferences.Get(VersionsKey, null);
                var versions = string.IsNullOrEmpty(stored)
                    ? new List<string>()
                    : stored.Split(Separator).ToList();

                _currentVersion = DeviceStandIn.AppVersion;
                _isFirstLaunchEver = versions.Count == 0;
                _isFirstLaunchForCurrentVersion = !versions.Contains(_currentVersion);
                if (_isFirstLaunchForCurrentVersion)
                {
                    versions.Add(_currentVersion);
                    Preferences.Set(VersionsKey, string.Join(Separator.ToString(), versions));
                }

                // The version launched before the current one first was.
                var index = versions.IndexOf(_currentVersion);
                _previousVersion = index > 0 ? versions[index - 1] : null;
            }
        }

        public static bool IsFirstLaunchEver
        {
            get { Track(); return _isFirstLaunchEver; }
        }

        public static bool IsFirstLaunchForCurrentVersion
        {
            get { Track(); return _isFirstLaunchForCurrentVersion; }
        }

        public static string CurrentVersion
        {
            get { Track(); return _currentVersion; }
        }

        /// <summary>The version launched before the current one; null on the first launch ever.</summary>
        public static string PreviousVersion
        {
            get { Track(); return _previousVersion; }
        }
    }
}
