// Stands in for Plugin.FirebaseAnalytics (CrossFirebaseAnalytics): keeps each logged event in memory, sends nothing.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Plugin.FirebaseAnalytics
{
    public interface IFirebaseAnalytics
    {
        void LogEvent(string name, IDictionary<string, object> parameters);
    }

    public static class CrossFirebaseAnalytics
    {
        static readonly RecordingFirebaseAnalytics Instance = new RecordingFirebaseAnalytics();

        public static IFirebaseAnalytics Current => Instance;

        /// <summary>Every event logged so far: its name and a copy of its parameters.</summary>
        public static IReadOnlyList<KeyValuePair<string, IDictionary<string, object>>> LoggedEvents => Instance.Logged;
    }

    class RecordingFirebaseAnalytics : IFirebaseAnalytics
    {
        readonly object _gate = new object();
        readonly List<KeyValuePair<string, IDictionary<string, object>>> _events =
            new List<KeyValuePair<string, IDictionary<string, object>>>();

        public IReadOnlyList<KeyValuePair<string, IDictionary<string, object>>> Logged
        {
            get { lock (_gate) return _events.ToList(); }
        }

        public void LogEvent(string name, IDictionary<string, object> parameters)
        {
            var copy = parameters == null
                ? new Dictionary<string, object>()
                : new Dictionary<string, object>(parameters);
            lock (_gate)
                _events.Add(new KeyValuePair<string, IDictionary<string, object>>(name, copy));
            Debug.WriteLine($"[firebase] {name} {string.Join(", ", copy.Select(p => p.Key + "=" + p.Value))}");
        }
    }
}
