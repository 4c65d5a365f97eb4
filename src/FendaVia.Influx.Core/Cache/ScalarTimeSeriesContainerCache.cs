/*
 * Holds one per-series cache for a single data container, keyed by the time series object. Each
 * public call walks its series in order, gets or creates that series' cache, initializes it on
 * first use with the maximum history depth, and forwards the save, delete or query to it. Queries
 * return one entry per input series, in input order. Dispose disposes every per-series cache
 * created so far.
 */
using System.Collections.Concurrent;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx;

/// Cache for scalar time series.
/// This cache supports deletion of data samples.
internal sealed class ScalarTimeSeriesContainerCache<TValue> : IDisposable
{
    private readonly TimeSeriesDataContainer timeSeriesDataContainer;
    private readonly ITimeSeriesManager timeSeriesManager;
    private readonly TimeSpan maxCacheHistory;
    /// <summary>
    /// Keyed by the series object itself, so lookups rely on TimeSeriesBase equality. Entries are
    /// created lazily by GetCachedSeriesAsync.
    /// </summary>
    private readonly ConcurrentDictionary<TimeSeriesBase<TValue>, CachedTimeSeriesDataSamples<TValue>> cachedScalarTimeSeries; 
    private bool disposedValue;

    public ScalarTimeSeriesContainerCache
    (
        TimeSeriesDataContainer timeSeriesDataContainer,
        ITimeSeriesManager timeSeriesManager,
        TimeSpan maxCacheHistory
    )
    {
        this.timeSeriesDataContainer = timeSeriesDataContainer;
        this.timeSeriesManager = timeSeriesManager;
        this.maxCacheHistory = maxCacheHistory;
        this.cachedScalarTimeSeries = new ConcurrentDictionary<TimeSeriesBase<TValue>, CachedTimeSeriesDataSamples<TValue>>();
    }

    /// <summary>
    /// <see cref="IDataSampleCacheService{TValue}"/>
    /// </summary>
    /// <param name="timeSeriesDataSamples"> <see cref="TimeSeriesDataSamples{TValue}"/></param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    public async Task SaveDataSamplesAsync(IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples,
        CancellationToken cancellationToken)
    {
        foreach (var series in timeSeriesDataSamples)
        {
            // The cast throws if a sample set belongs to a series that is not a
            // TimeSeriesBase<TValue>. Series are handled one after another, so an exception leaves
            // the remaining ones unsaved.
            var cachedSeries = await GetCachedSeriesAsync((TimeSeriesBase<TValue>)series.TimeSeries, cancellationToken).ConfigureAwait(false);
            await cachedSeries.SaveDataSamplesAsync(series, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// <see cref="IDataSampleCacheService{TValue}"/>
    /// </summary>
    /// <param name="criteria"><see cref="TimeSeriesDataSamplesDeletionCriteria"/></param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    public async Task DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria,
        CancellationToken cancellationToken)
    {
        // Criteria for series of another value type are filtered out and skipped, whereas a
        // mismatch in the save path throws.
        foreach (TimeSeriesDataSamplesDeletion timeSeriesCriteria in criteria.TimeSeries.Where(c=>c.TimeSeries is TimeSeriesBase<TValue>))
        {
            var cachedSeries = await GetCachedSeriesAsync((TimeSeriesBase<TValue>)timeSeriesCriteria.TimeSeries, cancellationToken).ConfigureAwait(false);
            await cachedSeries.DeleteDataSamplesAsync(timeSeriesCriteria, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// <see cref="IDataSampleCacheService{TValue}"/>
    /// </summary>
    /// <param name="timeSeries"><see cref="IReadOnlyList{T}"/></param>
    /// <param name="query"><see cref="InstantTimeSeriesQuery"/></param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync(
        IReadOnlyList<TimeSeriesBase<TValue>> timeSeries,
        InstantTimeSeriesQuery query,
        CancellationToken cancellationToken)
    {
        // Produces one result per input series in the same order; an empty input gives an empty
        // result.
        List<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples = new List<TimeSeriesDataSamples<TValue>>();
        foreach (var scalarTimeSeries in timeSeries)
        {
            var cachedSeries = await GetCachedSeriesAsync(scalarTimeSeries, cancellationToken).ConfigureAwait(false);
            var samples = await cachedSeries.GetDataSamplesAsync(query, cancellationToken).ConfigureAwait(false);
            timeSeriesDataSamples.Add(samples);
        }
        return timeSeriesDataSamples;
    }

    /// <summary>
    /// <see cref="IDataSampleCacheService{TValue}"/>
    /// </summary>
    /// <param name="timeSeries"><see cref="IReadOnlyList{IntervalTimeSeries}"/></param>
    /// <param name="query"><see cref="IntervalTimeSeriesQuery"/></param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync(
        IReadOnlyList<TimeSeriesBase<TValue>> timeSeries,
        IntervalTimeSeriesQuery query,
        CancellationToken cancellationToken)
    {
        // Same flow as the instant overload, with each series answering the interval query
        // instead.
        List<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples = new List<TimeSeriesDataSamples<TValue>>();
        foreach (var scalarTimeSeries in timeSeries)
        {
            var cachedSeries = await GetCachedSeriesAsync(scalarTimeSeries, cancellationToken).ConfigureAwait(false);
            var samples = await cachedSeries.GetDataSamplesAsync(query, cancellationToken).ConfigureAwait(false);
            timeSeriesDataSamples.Add(samples);
        }
        return timeSeriesDataSamples;
    }

    /// <summary>
    /// Dispose pattern with no finalizer, so disposing is always true here.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    
    private async Task<CachedTimeSeriesDataSamples<TValue>> GetCachedSeriesAsync(TimeSeriesBase<TValue> timeSeries,
        CancellationToken cancellationToken)
    {
        // Runs before the key lookup because a null key would make GetOrAdd throw
        // ArgumentNullException.
        timeSeries.IsNotNull(nameof(timeSeries));
        // Under concurrent first access, GetOrAdd may run the factory more than once, but only one
        // instance is stored and returned to every caller.
        var cacheFound = this.cachedScalarTimeSeries.GetOrAdd(timeSeries,
            (ts) => new CachedTimeSeriesDataSamples<TValue>(ts, this.timeSeriesDataContainer, this.timeSeriesManager, this.maxCacheHistory));
        // Initialization happens lazily, on the first access that finds the cache not yet
        // initialized, with maxCacheHistory passed as the depth.
        if (!cacheFound.IsInitialized)
        {
            await cacheFound.InitializeAsync(this.maxCacheHistory, cancellationToken).ConfigureAwait(false);
        }
        return cacheFound;
    }
    
    private void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls no-ops.
        if (!disposedValue)
        {
            if (disposing)
            {
                // Disposes every per-series cache created so far; the dictionary itself is not
                // cleared.
                cachedScalarTimeSeries.Values.ForEach(cachedSeries => cachedSeries.Dispose());
            }
            disposedValue = true;
        }
    }
}
