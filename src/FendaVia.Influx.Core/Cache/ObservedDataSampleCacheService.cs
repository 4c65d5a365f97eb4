using System.Collections.Concurrent;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx;

/// <summary>
/// POCO class that implements <see cref="IDataSampleCacheService{TValue}"/> interface that caches a specified
/// amount of observed data time series samples. All methods in this class are caching methods.
/// </summary>
/// <remarks>
/// WARNING: This class does not support caching other type of time series data samples except observed time series (i.e: <see cref="ObservedTimeSeries"/>, <see cref="BooleanObservedTimeSeries"/>).
/// </remarks>
public sealed class ObservedDataSampleCacheService<TValue> : IDataSampleCacheService<TValue>, IDisposable
{
    private readonly ITimeSeriesManager innerTimeSeriesManager; /// <see cref="ITimeSeriesManager"/>
    private readonly ITimeSeriesDataContainerManager timeSeriesDataContainerManager; /// <see cref="ITimeSeriesDataContainerManager"/>
    private readonly SemaphoreSlim semaphore; /// <see cref="SemaphoreSlim"/>
    private readonly TimeSpan realtimeCacheDepth; /// <see cref="System.TimeSpan"/>
    private readonly ConcurrentDictionary<int, ScalarTimeSeriesContainerCache<TValue>> cachedContainers; /// <see cref="ConcurrentDictionary{TKey,TValue}"/>
    private bool disposedValue;

    /// <summary>
    /// maxConcurrentRequestsNumber must not be negative. With zero, every call waits until its
    /// token is cancelled. cacheDepth is passed to every container cache as its history depth.
    /// </summary>
    public ObservedDataSampleCacheService(ITimeSeriesManager innerTimeSeriesManager,
        ITimeSeriesDataContainerManager timeSeriesDataContainerManager, int maxConcurrentRequestsNumber, TimeSpan cacheDepth)
    {
        this.innerTimeSeriesManager = innerTimeSeriesManager;
        this.timeSeriesDataContainerManager = timeSeriesDataContainerManager;
        this.cachedContainers = new ConcurrentDictionary<int, ScalarTimeSeriesContainerCache<TValue>>();
        this.semaphore = new SemaphoreSlim(maxConcurrentRequestsNumber);
        this.realtimeCacheDepth = cacheDepth;
    }

    /// <summary>
    /// <see cref="IDataSampleCacheService{TValue}"/>
    /// </summary>
    /// <param name="timeSeriesDataSamples"> <see cref="TimeSeriesDataSamples{TValue}"/></param>
    /// <param name="dataContainer"><see cref="TimeSeriesDataContainer"/></param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    public async Task SaveDataSamplesAsync(IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples,
        TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
    {
        ScalarTimeSeriesContainerCache<TValue> cachedContainer =
            await GetCacheAsync(dataContainer, cancellationToken).ConfigureAwait(false);
        await cachedContainer.SaveDataSamplesAsync(timeSeriesDataSamples, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// <see cref="IDataSampleCacheService{TValue}"/>
    /// </summary>
    /// <param name="criteria"><see cref="TimeSeriesDataSamplesDeletionCriteria"/></param>
    /// <param name="dataContainer"><see cref="TimeSeriesDataContainer"/></param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    public async Task DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria,
        TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
    {
        ScalarTimeSeriesContainerCache<TValue> cachedContainer =
            await GetCacheAsync(dataContainer, cancellationToken).ConfigureAwait(false);
        await cachedContainer.DeleteDataSamplesAsync(criteria, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// <see cref="IDataSampleCacheService{TValue}"/>
    /// </summary>
    /// <param name="timeSeries"><see cref="IReadOnlyList{T}"/></param>
    /// <param name="query"><see cref="InstantTimeSeriesQuery"/></param>
    /// <param name="dataContainer"><see cref="TimeSeriesDataContainer"/></param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync(
        IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query,
        TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
    {
        ScalarTimeSeriesContainerCache<TValue> cachedContainer =
            await GetCacheAsync(dataContainer, cancellationToken).ConfigureAwait(false);
        IReadOnlyList<TimeSeriesDataSamples<TValue>> result =
            await cachedContainer.GetDataSamplesAsync(timeSeries, query, cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// <see cref="IDataSampleCacheService{TValue}"/>
    /// </summary>
    /// <param name="timeSeries"><see cref="IReadOnlyList{IntervalTimeSeries}"/></param>
    /// <param name="query"><see cref="IntervalTimeSeriesQuery"/></param>
    /// <param name="dataContainer"><see cref="TimeSeriesDataContainer"/></param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync(
        IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query,
        TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
    {
        ScalarTimeSeriesContainerCache<TValue> cachedContainer =
            await GetCacheAsync(dataContainer, cancellationToken).ConfigureAwait(false);
        return await cachedContainer.GetDataSamplesAsync(timeSeries, query, cancellationToken).ConfigureAwait(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                // The semaphore is disposed before the container caches, so later requests fail at
                // the semaphore rather than reaching a disposed cache.
                semaphore.Dispose();
                cachedContainers.Values.ForEach(cachedContainer => cachedContainer.Dispose());
            }
            disposedValue = true;
        }
    }

    /// <summary>
    /// The semaphore is held only while finding or creating the container cache. The save, delete
    /// or read that follows runs outside it.
    /// </summary>
    private async Task<ScalarTimeSeriesContainerCache<TValue>> GetCacheAsync(
        TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
    {
        // After Dispose this throws ObjectDisposedException, because the semaphore is disposed.
        await semaphore.WaitAsync(cancellationToken);
        try
        {
            // A null container means the default container. It is fetched again on every call
            // rather than being kept.
            var container = dataContainer ?? await this.timeSeriesDataContainerManager.GetDefaultAsync(cancellationToken).ConfigureAwait(false);
            // One cache per container Id. Under concurrency GetOrAdd may run this factory more
            // than once, but only one result is stored and returned to all callers.
            return this.cachedContainers.GetOrAdd(container.Id, (int _) =>
            {
                ScalarTimeSeriesContainerCache<TValue> memoryCache = new ScalarTimeSeriesContainerCache<TValue>(container,
                    innerTimeSeriesManager, this.realtimeCacheDepth);
                return memoryCache;
            });
        }
        finally
        {
            // Released in finally so that a failed or cancelled default-container lookup does not
            // use up a slot.
            semaphore.Release();
        }
    }
}
