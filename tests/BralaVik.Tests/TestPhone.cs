using System;
using System.IO;
using System.Threading;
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

        /// <summary>
        /// Makes the calling thread the phone's main thread until the result is disposed, when
        /// the thread goes back to the test runner.
        /// </summary>
        public static IDisposable Main()
        {
            var runner = SynchronizationContext.Current;
            lock (Gate)
            {
                if (!_ready)
                {
                    PhonePlatform.Init(Path.Combine(Path.GetTempPath(), "bralavik-tests-" + Guid.NewGuid().ToString("N")));
                    _ready = true;
                }
                PhonePlatform.Loop.Attach();
            }
            return new Scope(runner);
        }

        sealed class Scope : IDisposable
        {
            readonly SynchronizationContext _runner;

            public Scope(SynchronizationContext runner) => _runner = runner;

            public void Dispose() => SynchronizationContext.SetSynchronizationContext(_runner);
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
