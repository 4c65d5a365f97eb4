/*
 * Acquires a SemaphoreSlim asynchronously while honouring a cancellation token, and returns a
 * disposable that releases the slot. The wait task is stored with the disposable so that Dispose
 * releases only after a successful acquisition, and releases at most once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.Execution
{
    public static class CancellableSemaphore
    {
        /// <summary>
        /// If the token cancels first, WaitAsync ends as cancelled and the await rethrows, so no
        /// disposable is returned and no slot needs releasing.
        /// </summary>
        public static async Task<IDisposable> WaitWithCancellationAsync(this SemaphoreSlim semaphore, CancellationToken cancellationToken = default(CancellationToken))
                {
                    //Wait until successfully sem.WaitAsync method belows exits.
                    Task awaitTask = semaphore.WaitAsync(cancellationToken);
                    await awaitTask.ConfigureAwait(false);
                    return new CancellableSemaphoreInternal(semaphore, awaitTask);
                }
        private sealed class CancellableSemaphoreInternal : IDisposable
        {
            private readonly SemaphoreSlim semaphoreSlim;
            private Task awaitTask;
            public CancellableSemaphoreInternal(SemaphoreSlim semaphoreSlim, Task awaitTask)
            {
                this.semaphoreSlim = semaphoreSlim;
                this.awaitTask = awaitTask;
            }

            // We do not release the semaphore if the awaitTask is cancelled.
            public void Dispose()
            {
                if (awaitTask?.Status == TaskStatus.RanToCompletion)
                {
                    this.semaphoreSlim.Release();
                    // Clearing the task turns any later Dispose call into a no-op, so the slot is
                    // never released twice.
                    this.awaitTask = null;
                }
            }
        }
    }
}
