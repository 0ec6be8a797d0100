// Stands in for the platform's storage of Application.Properties (a file in the app data folder).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace BralaVik.Phone.Platform
{
    /// <summary>
    /// Keeps Application.Properties in properties.json in the data directory, each value with its
    /// type, so a restart reads back what was saved.
    /// </summary>
    public class PropertiesStore : IDeserializer
    {
        private static readonly object FileLock = new object();

        public static string FilePath { get; set; }

        private class Entry
        {
            public string Type { get; set; }
            public string Value { get; set; }
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> result = new Dictionary<string, object>();
            lock (FileLock)
            {
                if (FilePath == null || !File.Exists(FilePath))
                {
                    return Task.FromResult(result);
                }
                try
                {
                    var entries = JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(FilePath));
                    foreach (var pair in entries)
                    {
                        result[pair.Key] = Read(pair.Value);
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[phone] could not read the app properties: " + e.Message);
                }
            }
            return Task.FromResult(result);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var entries = new Dictionary<string, Entry>();
            foreach (var pair in properties)
            {
                if (pair.Value == null)
                {
                    entries[pair.Key] = new Entry { Type = "null" };
                    continue;
                }
                // Only null, string, bool, Guid, DateTime, decimal and primitive numeric values
                // are written. Any other value is dropped without a message. Xamarin.Forms' own
                // store instead hands the whole dictionary to DataContractSerializer.
                var type = pair.Value.GetType();
                string value;
                if (pair.Value is DateTime date)
                {
                    value = date.ToString("o", CultureInfo.InvariantCulture);
                }
                else if (pair.Value is IFormattable formattable && type.IsPrimitive || pair.Value is decimal)
                {
                    value = ((IFormattable)pair.Value).ToString(null, CultureInfo.InvariantCulture);
                }
                else if (pair.Value is string || pair.Value is bool || pair.Value is Guid)
                {
                    value = pair.Value.ToString();
                }
                else
                {
                    // Only primitive values can be kept, as on the phone.
                    continue;
                }
                entries[pair.Key] = new Entry { Type = type.FullName, Value = value };
            }
            lock (FileLock)
            {
                if (FilePath != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(entries));
                }
            }
            return Task.CompletedTask;
        }

        private static object Read(Entry entry)
        {
            if (entry.Type == "null")
            {
                return null;
            }
            var type = Type.GetType(entry.Type);
            if (type == typeof(string)) return entry.Value;
            if (type == typeof(DateTime)) return DateTime.Parse(entry.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type == typeof(Guid)) return Guid.Parse(entry.Value);
            if (type == typeof(bool)) return bool.Parse(entry.Value);
            return Convert.ChangeType(entry.Value, type, CultureInfo.InvariantCulture);
        }
    }
}
