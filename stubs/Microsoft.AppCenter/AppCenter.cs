// Stands in for Microsoft.AppCenter.AppCenter: records the start call, sends nothing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly object Gate = new object();
        static readonly List<Type> StartedServices = new List<Type>();

        /// <summary>The app secret given to the last Start call; null until started.</summary>
        public static string AppSecret { get; private set; }

        /// <summary>The services given to Start, in the order given.</summary>
        public static IReadOnlyList<Type> Services
        {
            get { lock (Gate) return StartedServices.ToList(); }
        }

        public static void Start(string appSecret, params Type[] services)
        {
            lock (Gate)
            {
                AppSecret = appSecret;
                StartedServices.AddRange(services ?? new Type[0]);
            }
            Debug.WriteLine($"[appcenter] start: {string.Join(", ", (services ?? new Type[0]).Select(s => s.Name))}");
        }
    }
}
