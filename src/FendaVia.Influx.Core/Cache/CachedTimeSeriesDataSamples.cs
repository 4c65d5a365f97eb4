/*
 * Answers queries on one time series in one data container from a sorted in-memory copy of its
 * samples since cacheStart, and passes the other queries to the time series manager.
 * InitializeAsync loads that copy once and then sets cacheStart. Until then cacheStart is
 * DateTime.MaxValue, so saves keep nothing and queries go to the manager. Saves and deletes keep
 * the copy in step, and a save can move cacheStart forward and drop the samples it leaves behind.
 * One semaphore guards the sorted list and every change to cacheStart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx;

/// <summary>
/// The recent samples of one time series in one data container, kept in memory from (now - cache depth) on:
/// the queries that fall in that period are answered from memory, the others by the time series manager.
/// </summary>
internal sealed class CachedTimeSeriesDataSamples<TValue> : IDisposable
{
    private readonly TimeSeriesBase<TValue> timeSeries;
    private readonly TimeSeriesDataContainer dataContainer;
    private readonly ITimeSeriesManager timeSeriesManager;
    /// <summary>
    /// Each method calls WaitAsync before its try block, so a canceled or failed wait never
    /// releases a slot it did not take.
    /// </summary>
    private readonly SemaphoreSlim sync = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Keyed by sample time, so each time holds one sample and a later save at that time replaces
    /// it; the ascending order lets DropExpired trim from index 0.
    /// </summary>
    private readonly SortedList<DateTime, DataSample<TValue>> samples = new SortedList<DateTime, DataSample<TValue>>();
    private TimeSpan cacheDepth;
    /// <summary>
    /// While this is MaxValue, the save filter drops every sample not stamped MaxValue, and the
    /// query checks fail for earlier times.
    /// </summary>
    private DateTime cacheStart = DateTime.MaxValue;
    private bool disposed;

    public CachedTimeSeriesDataSamples(TimeSeriesBase<TValue> timeSeries, TimeSeriesDataContainer dataContainer,
        ITimeSeriesManager timeSeriesManager, TimeSpan maxCacheHistory)
    {
        this.timeSeries = timeSeries ?? throw new ArgumentNullException(nameof(timeSeries));
        this.dataContainer = dataContainer;
        this.timeSeriesManager = timeSeriesManager ?? throw new ArgumentNullException(nameof(timeSeriesManager));
        // InitializeAsync replaces this with the depth passed to it.
        cacheDepth = maxCacheHistory;
    }

    public bool IsInitialized { get; private set; }

    /// <summary>
    /// Loads the samples of the last <paramref name="maxCacheHistory"/> (once).
    /// </summary>
    public async Task InitializeAsync(TimeSpan maxCacheHistory, CancellationToken cancellationToken)
    {
        await sync.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // A second call returns without reloading, even when it passes another depth.
            if (IsInitialized)
            {
                return;
            }

            cacheDepth = maxCacheHistory;
            var start = DateTime.UtcNow - cacheDepth;
            // The end is MaxValue marked UTC, so samples stamped later than now are loaded too.
            var query = new IntervalTimeSeriesQuery(start, DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc));
            var loaded = await timeSeriesManager.GetDataSamplesAsync(new[] { timeSeries }, query, dataContainer, cancellationToken).ConfigureAwait(false);
            samples.Clear();
            // If the load above throws, none of this runs: IsInitialized stays false and a later
            // call loads again.
            foreach (var sample in loaded.SelectMany(l => l.DataSamples))
            {
                samples[sample.Time] = sample;
            }

            // Set only once the copy is filled, so the cache answers queries only after it holds
            // the whole period.
            cacheStart = start;
            IsInitialized = true;
        }
        finally
        {
            sync.Release();
        }
    }

    /// <summary>
    /// Keeps the saved samples that fall in the cached period.
    /// </summary>
    public async Task SaveDataSamplesAsync(TimeSeriesDataSamples<TValue> dataSamples, CancellationToken cancellationToken)
    {
        await sync.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // With cacheStart at 10:00, a batch at 09:50 and 10:10 keeps only the 10:10 sample.
            foreach (var sample in dataSamples.DataSamples.Where(s => s != null && s.Time >= cacheStart))
            {
                samples[sample.Time] = sample;
            }

            // Runs after the adds, so a sample added just now is removed again if the period has
            // already moved past it.
            DropExpired();
        }
        finally
        {
            sync.Release();
        }
    }

    public async Task DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletion deletion, CancellationToken cancellationToken)
    {
        await sync.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // ToList copies the matching keys first, because removing from the SortedList while
            // enumerating its Keys would throw.
            foreach (var time in samples.Keys.Where(deletion.Matches).ToList())
            {
                samples.Remove(time);
            }
        }
        finally
        {
            sync.Release();
        }
    }

    public async Task<TimeSeriesDataSamples<TValue>> GetDataSamplesAsync(InstantTimeSeriesQuery query, CancellationToken cancellationToken)
    {
        // This check runs without the lock, so queries the cache cannot answer skip the semaphore.
        // A query with a snapshot time always goes to the manager.
        if (!query.SnapshotTime.HasValue && query.Time >= cacheStart)
        {
            await sync.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Searches forward from the query time when AfterTime is set, otherwise backward,
                // skipping samples that query.Accepts rejects. cacheStart is checked again under
                // the lock because a save may have moved it since the check above. Example: with
                // cacheStart at 10:00 and a backward query at 10:30, a cached 10:15 sample is
                // returned. If the cache holds only 10:45, found is null and the manager is asked.
                DataSample<TValue> found = query.AfterTime
                    ? samples.Values.FirstOrDefault(s => s.Time >= query.Time && query.Accepts(s))
                    : samples.Values.LastOrDefault(s => s.Time <= query.Time && query.Accepts(s));

                // after the query time, the cache holds every sample; before it, an older sample may lie before the cache
                if (query.Time >= cacheStart && (found != null || query.AfterTime))
                {
                    return new TimeSeriesDataSamples<TValue>(timeSeries, found == null ? Array.Empty<DataSample<TValue>>() : new[] { found });
                }
            }
            finally
            {
                sync.Release();
            }
        }

        // Reached for snapshot queries, for times before cacheStart and for backward searches that
        // found nothing. The manager gets a one-series array, so its first result belongs to this
        // series, and an empty set is returned when it gives none.
        var result = await timeSeriesManager.GetDataSamplesAsync(new[] { timeSeries }, query, dataContainer, cancellationToken).ConfigureAwait(false);
        return result.FirstOrDefault() ?? new TimeSeriesDataSamples<TValue>(timeSeries, Array.Empty<DataSample<TValue>>());
    }

    public async Task<TimeSeriesDataSamples<TValue>> GetDataSamplesAsync(IntervalTimeSeriesQuery query, CancellationToken cancellationToken)
    {
        if (!query.SnapshotTime.HasValue && query.StartTime >= cacheStart)
        {
            await sync.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Checked again under the lock, because a save may have moved cacheStart.
                if (query.StartTime >= cacheStart)
                {
                    // The whole interval lies after cacheStart, so an empty list is a real answer
                    // and is not passed on. An interval that starts before cacheStart goes to the
                    // manager whole, even if most of it is cached.
                    return new TimeSeriesDataSamples<TValue>(timeSeries,
                        samples.Values.Where(s => query.Contains(s.Time) && query.Accepts(s)).ToList());
                }
            }
            finally
            {
                sync.Release();
            }
        }

        var result = await timeSeriesManager.GetDataSamplesAsync(new[] { timeSeries }, query, dataContainer, cancellationToken).ConfigureAwait(false);
        return result.FirstOrDefault() ?? new TimeSeriesDataSamples<TValue>(timeSeries, Array.Empty<DataSample<TValue>>());
    }

    public void Dispose()
    {
        // The flag makes a second call do nothing. After disposal, the methods that wait on sync
        // throw ObjectDisposedException.
        if (!disposed)
        {
            disposed = true;
            sync.Dispose();
        }
    }

    // the cached period slides with the present time
    private void DropExpired()
    {
        // Example: with a depth of 1 h, cacheStart at 10:00 and the time now 11:30, start is
        // 10:30. Samples at 10:10 and 10:20 are removed and one at 10:40 stays.
        var start = DateTime.UtcNow - cacheDepth;
        // cacheStart never moves back. Before initialization it is MaxValue, so nothing is
        // trimmed.
        if (start <= cacheStart)
        {
            return;
        }

        cacheStart = start;
        while (samples.Count > 0 && samples.Keys[0] < cacheStart)
        {
            samples.RemoveAt(0);
        }
    }
}
