/*
 * Runs asynchronous operations through one shared Polly bulkhead, at most two at a time with the
 * rest queued, and lets callers cancel all of them together. ExecuteAsync hands each operation the
 * current shared token; CancelAll cancels it, pauses, then installs a fresh source for later
 * calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Polly;
using Polly.Bulkhead;
namespace BralaVik.RestClient.Clients
{
    public class HttpClientHelper
    {
        public static async Task CancelAll()
        {
            _cancellationTokenSource.Cancel();
            // Operations already started keep the old token, so they still see the cancellation
            // after the swap below.
            await Task.Delay(500);
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public static async Task ExecuteAsync(Func<CancellationToken, Task> operation)
        {
            try
            {
                if (!_cancellingInProgress)
                {
                    await _throttler.ExecuteAsync(operation, _cancellationTokenSource.Token);
                    return;
                }
                else
                    Helpers.Logging.GetInstance().Log(Helpers.Logging.Level.Info, "Can't execute ... cancelling all jobs in progress");
                


            }
            catch (Exception exc)
            {
                //if it is a cancelled call, its ok if not, throw it out of here
                if (!_cancellationTokenSource.IsCancellationRequested)
                    throw exc;
            }
        }

        static int _maxParallelCalls = 2;
        static int _maxCallesQueued = Int32.MaxValue;
        private static CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Static initializers run in textual order, so both limits must stay declared above this
        /// line or the bulkhead is built from zeros.
        /// </summary>
        private static AsyncBulkheadPolicy _throttler = Policy.BulkheadAsync(_maxParallelCalls, _maxCallesQueued);
        private static bool _cancellingInProgress = false;
    }
}
