// Stands in for Xamarin.Essentials.Preferences: kept in preferences.json in the app data folder, so they survive a restart.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Values live in a JSON file in the app data folder rather than in the platform's settings
    /// store. Only string and bool values are supported, with no sharedName overloads and no Clear,
    /// all of which Xamarin.Essentials has.
    /// </summary>
    public static class Preferences
    {
        const string FileName = "preferences.json";

        static readonly object Gate = new object();
        // Strings that look like dates stay strings.
        static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
        static string _loadedFrom;
        static Dictionary<string, object> _values;

        public static bool ContainsKey(string key)
        {
            lock (Gate)
                return Values().ContainsKey(key);
        }

        public static void Remove(string key)
        {
            lock (Gate)
            {
                if (Values().Remove(key))
                    Save();
            }
        }

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);

        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);

        /// <summary>A null value removes the key.</summary>
        public static void Set(string key, string value) => Write(key, value);

        public static void Set(string key, bool value) => Write(key, value);

        static T Read<T>(string key, T defaultValue)
        {
            lock (Gate)
                return Values().TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
        }

        static void Write(string key, object value)
        {
            lock (Gate)
            {
                if (value == null)
                    Values().Remove(key);
                else
                    Values()[key] = value;
                Save();
            }
        }

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, FileName);

        // Read again whenever the data folder has been moved to another one.
        static Dictionary<string, object> Values()
        {
            var path = FilePath;
            if (_values == null || _loadedFrom != path)
            {
                _values = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path), ReadSettings) ?? new Dictionary<string, object>()
                    : new Dictionary<string, object>();
                _loadedFrom = path;
            }
            return _values;
        }

        static void Save()
        {
            var path = FilePath;
            var temporary = path + ".tmp";
            File.WriteAllText(temporary, JsonConvert.SerializeObject(_values, Formatting.Indented));
            if (File.Exists(path))
                File.Delete(path);
            File.Move(temporary, path);
        }
    }
}
