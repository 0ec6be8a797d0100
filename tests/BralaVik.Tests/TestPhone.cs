using System;
using System.IO;
using System.Threading.Tasks;
using BralaVik.Phone.Platform;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BralaVik.Tests
{
    /// <summary>
    /// The phone's platform part, set up once for all tests with its data in a fresh folder.
    /// </summary>
    public static class TestPhone
    {
        static readonly object Gate = new object();
        static bool _ready;

        public static void Ensure()
        {
            lock (Gate)
            {
                if (_ready)
                {
                    PhonePlatform.Loop.Attach();
                    return;
                }
                PhonePlatform.Init(Path.Combine(Path.GetTempPath(), "bralavik-tests-" + Guid.NewGuid().ToString("N")));
                _ready = true;
            }
        }

        /// <summary>
        /// Runs the main loop until the task ends, as the phone does while the app awaits.
        /// </summary>
        public static void Await(Task task)
        {
            Assert.True(PhonePlatform.Loop.RunUntil(() => task.IsCompleted, TimeSpan.FromSeconds(60)), "timed out");
            task.GetAwaiter().GetResult();
        }
    }
}
