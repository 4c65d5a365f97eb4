/*
 * Locks the data samples of each series at the given lock time, skipping any series whose current
 * lock time is already later, so a newer lock is never moved back.
 */
using System;
using FendaVia.Em2s.TimeSeries;
using System.Threading;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace FendaVia.Influx.TimeSeries
{
    public class TimeSeriesLockerPreservingNewerLockTime : ITimeSeriesLocker
    {
        public async Task LockSeriesAsync(TimeSeriesBase[] series, TimeSeriesDataContainer timeSeriesDataContainer, DateTime lockTime, CancellationToken cancellationToken)
        {
            foreach (var serie in series)
            {
                // On cancellation the remaining series stay unlocked and the method returns
                // without throwing; series already locked stay locked.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                await LockSeriesAsync(serie, timeSeriesDataContainer, lockTime, cancellationToken);
            }
        }

        private async Task LockSeriesAsync(TimeSeriesBase serie, TimeSeriesDataContainer timeSeriesDataContainer, DateTime lockTime, CancellationToken cancellationToken)
        {
            var time = await serie.GetLockTimeAsync(timeSeriesDataContainer, cancellationToken);
            // A missing lock time, or one equal to lockTime, still leads to locking at lockTime.
            if (time.HasValue && time.Value > lockTime)
            {
                return;
            }

            await serie.LockDataSamplesAsync(lockTime, timeSeriesDataContainer, cancellationToken);
        }
    }
}
