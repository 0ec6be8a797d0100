// Stands in for Xamarin.Essentials.FileSystem: the app's data and cache folders under DeviceStandIn.DataDirectory.
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Folder("data");

        public static string CacheDirectory => Folder("cache");

        // On the phone both folders exist before the app first runs.
        static string Folder(string name) =>
            Directory.CreateDirectory(Path.Combine(DeviceStandIn.DataDirectory, name)).FullName;
    }
}
