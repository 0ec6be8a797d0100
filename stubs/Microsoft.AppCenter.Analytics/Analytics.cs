// Stands in for Microsoft.AppCenter.Analytics.Analytics: keeps each tracked event in memory, sends nothing.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        static readonly object Gate = new object();
        static readonly List<KeyValuePair<string, IDictionary<string, string>>> Events =
            new List<KeyValuePair<string, IDictionary<string, string>>>();

        /// <summary>Every event tracked so far: its name and a copy of its properties.</summary>
        public static IReadOnlyList<KeyValuePair<string, IDictionary<string, string>>> TrackedEvents
        {
            get { lock (Gate) return Events.ToList(); }
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var copy = properties == null
                ? new Dictionary<string, string>()
                : new Dictionary<string, string>(properties);
            lock (Gate)
                Events.Add(new KeyValuePair<string, IDictionary<string, string>>(name, copy));
            Debug.WriteLine($"[analytics] {name} {string.Join(", ", copy.Select(p => p.Key + "=" + p.Value))}");
        }
    }
}
