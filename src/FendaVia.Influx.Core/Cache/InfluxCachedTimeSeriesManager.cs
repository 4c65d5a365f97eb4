/*
 * Wraps an inner time series manager and adds an in-memory cache for double-valued samples only.
 * Saves and deletions go to the inner manager first, then to the cache. Reads of double series are
 * answered by the cache alone. Any other value type, and every properties call, goes straight to
 * the inner manager. The cache comes from the factory, which is handed the inner manager, and it
 * is the only thing this class disposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx;

/// <summary>
/// Time series manager keeping the recent observed samples of the scalar (double) time series in memory: their reads
/// are answered from the cache, their saves and deletions go to the inner manager and then to the cache. Other value
/// types go straight to the inner manager.
/// </summary>
public sealed class InfluxCachedTimeSeriesManager : ITimeSeriesManager, IDisposable
{
    /// <summary>
    /// Receives every write and every non-double read; this class never disposes it.
    /// </summary>
    private readonly ITimeSeriesManager inner;
    private readonly IDataSampleCacheService<double> cache;

    public InfluxCachedTimeSeriesManager(ITimeSeriesManager inner, IInfluxCacheFactory cacheFactory)
    {
        this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
        if (cacheFactory == null)
        {
            throw new ArgumentNullException(nameof(cacheFactory));
        }

        // The factory is handed the inner manager, so the cache is built over the same store that
        // receives the writes.
        cache = cacheFactory.CreateObservedDoubleCache(inner);
    }

    public Task<ITimeSeriesProperties> GetPropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        => inner.GetPropertiesAsync(timeSeries, dataContainer, cancellationToken);

    public Task SavePropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, ITimeSeriesPersistableProperties properties, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        => inner.SavePropertiesAsync(timeSeries, properties, dataContainer, cancellationToken);

    public async Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        // The inner save runs first, so the cache only sees samples the store accepted. If the
        // inner call throws, the cache is left untouched. The inner result is what the caller
        // gets.
        var result = await inner.SaveDataSamplesAsync(timeSeriesDataSamples, dataContainer, cancellationToken).ConfigureAwait(false);
        // This test succeeds when TValue is double; samples of other value types never reach the
        // cache.
        if (timeSeriesDataSamples is IReadOnlyList<TimeSeriesDataSamples<double>> doubleSamples)
        {
            await cache.SaveDataSamplesAsync(doubleSamples, dataContainer, cancellationToken).ConfigureAwait(false);
        }

        return result;
    }

    public async Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        var result = await inner.DeleteDataSamplesAsync(criteria, options, dataContainer, cancellationToken).ConfigureAwait(false);
        // Runs for every deletion, whatever the value type, because the criteria carry no value
        // type. The options are not passed to the cache.
        await cache.DeleteDataSamplesAsync(criteria, dataContainer, cancellationToken).ConfigureAwait(false);
        return result;
    }

    public Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        => inner.DeleteDataSamplesStatusRecordsAsync(criteria, options, dataContainer, cancellationToken);

    public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        // In this branch the inner manager is not called at all: the cache alone produces the
        // double samples.
        if (timeSeries is IReadOnlyList<TimeSeriesBase<double>> doubleSeries)
        {
            var samples = await cache.GetDataSamplesAsync(doubleSeries, query, dataContainer, cancellationToken).ConfigureAwait(false);
            // The cast back holds because TValue is double in this branch.
            return (IReadOnlyList<TimeSeriesDataSamples<TValue>>)samples;
        }

        return await inner.GetDataSamplesAsync(timeSeries, query, dataContainer, cancellationToken).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        // Same routing as the instant query: interval reads of double series are served by the
        // cache.
        if (timeSeries is IReadOnlyList<TimeSeriesBase<double>> doubleSeries)
        {
            var samples = await cache.GetDataSamplesAsync(doubleSeries, query, dataContainer, cancellationToken).ConfigureAwait(false);
            return (IReadOnlyList<TimeSeriesDataSamples<TValue>>)samples;
        }

        return await inner.GetDataSamplesAsync(timeSeries, query, dataContainer, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Only the cache is disposed; the inner manager stays with whoever supplied it.
    /// </summary>
    public void Dispose()
    {
        (cache as IDisposable)?.Dispose();
    }
}
