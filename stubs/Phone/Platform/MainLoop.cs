// Stands in for the phone's UI thread: one queue of work, run by whichever thread pumps it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace BralaVik.Phone.Platform
{
    /// <summary>
    /// The main loop. Work posted from any thread runs in order on the thread that pumps the loop;
    /// await continuations come back here because the loop is the SynchronizationContext.
    /// </summary>
    public sealed class MainLoop : SynchronizationContext
    {
        private readonly object _lock = new object();
        private readonly Queue<(SendOrPostCallback Callback, object State)> _queue = new Queue<(SendOrPostCallback, object)>();
        private readonly AutoResetEvent _signal = new AutoResetEvent(false);
        private int _threadId;

        /// <summary>
        /// The managed thread id of the thread that pumps the loop (the phone's UI thread).
        /// </summary>
        public int ThreadId => _threadId;

        /// <summary>
        /// Raised on the loop after each piece of work has run.
        /// </summary>
        public event Action WorkDone;

        /// <summary>
        /// Exceptions thrown by work items (an async void handler's exception ends up here).
        /// </summary>
        public event Action<Exception> UnhandledException;

        public MainLoop()
        {
            _threadId = Environment.CurrentManagedThreadId;
        }

        public bool IsOnLoopThread => Environment.CurrentManagedThreadId == _threadId;

        public int Pending
        {
            get { lock (_lock) return _queue.Count; }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_lock)
            {
                _queue.Enqueue((d, state));
            }
            _signal.Set();
        }

        public void Post(Action action) => Post(_ => action(), null);

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsOnLoopThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim(false))
            {
                Exception error = null;
                Post(_ =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
                if (error != null)
                {
                    throw error;
                }
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Makes the calling thread the loop's thread.
        /// </summary>
        public void Attach()
        {
            _threadId = Environment.CurrentManagedThreadId;
            SetSynchronizationContext(this);
        }

        /// <summary>
        /// Runs the queued work, waiting up to <paramref name="wait"/> for some to arrive. Returns
        /// true when something ran.
        /// </summary>
        public bool RunOnce(TimeSpan wait)
        {
            Attach();
            (SendOrPostCallback Callback, object State) item;
            lock (_lock)
            {
                if (_queue.Count == 0)
                {
                    item = default;
                }
                else
                {
                    item = _queue.Dequeue();
                }
            }

            if (item.Callback == null)
            {
                if (wait > TimeSpan.Zero)
                {
                    _signal.WaitOne(wait);
                }
                return false;
            }

            try
            {
                item.Callback(item.State);
            }
            catch (Exception e)
            {
                if (UnhandledException != null)
                {
                    UnhandledException(e);
                }
                else
                {
                    Console.Error.WriteLine("[phone] unhandled exception on the main thread: " + e);
                }
            }

            try
            {
                WorkDone?.Invoke();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[phone] " + e);
            }
            return true;
        }

        /// <summary>
        /// Pumps the loop for the given time.
        /// </summary>
        public void RunFor(TimeSpan time)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < time)
            {
                var left = time - watch.Elapsed;
                RunOnce(left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
            }
        }

        /// <summary>
        /// Pumps the loop until <paramref name="done"/> holds or the time is up. Returns whether it
        /// holds.
        /// </summary>
        public bool RunUntil(Func<bool> done, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed >= timeout)
                {
                    return done();
                }
                RunOnce(TimeSpan.FromMilliseconds(20));
            }
            return true;
        }

        /// <summary>
        /// Runs everything already queued (and what that queues), without waiting.
        /// </summary>
        public void Drain(int max = 10000)
        {
            for (var i = 0; i < max && RunOnce(TimeSpan.Zero); i++)
            {
            }
        }
    }
}
