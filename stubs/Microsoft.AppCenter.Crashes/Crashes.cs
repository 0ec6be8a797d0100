// Stands in for Microsoft.AppCenter.Crashes.Crashes: keeps each reported error in memory, sends nothing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        static readonly object Gate = new object();
        static readonly List<KeyValuePair<Exception, IDictionary<string, string>>> Errors =
            new List<KeyValuePair<Exception, IDictionary<string, string>>>();

        /// <summary>Every error reported so far: the exception and a copy of its properties.</summary>
        public static IReadOnlyList<KeyValuePair<Exception, IDictionary<string, string>>> TrackedErrors
        {
            get { lock (Gate) return Errors.ToList(); }
        }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var copy = properties == null
                ? new Dictionary<string, string>()
                : new Dictionary<string, string>(properties);
            lock (Gate)
                Errors.Add(new KeyValuePair<Exception, IDictionary<string, string>>(exception, copy));
            Debug.WriteLine($"[crashes] {exception?.GetType().Name}: {exception?.Message}");
        }
    }
}
