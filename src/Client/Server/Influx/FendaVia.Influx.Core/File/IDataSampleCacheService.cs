using FendaVia.Em2s.TimeSeries;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx
{
    /// <summary>
    /// Reads, saves and deletes data samples of value type TValue, always scoped to one data
    /// container. The two reads differ only in the query kind: one takes an instant query, the
    /// other an interval query. Each call takes a cancellation token so that long reads or writes
    /// can be stopped.
    /// </summary>
    public interface IDataSampleCacheService<TValue>
    {
        /// <summary>
        /// Gets the data samples.
        /// </summary>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="query">The time series query.</param>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>List of time series data samples.</returns>
        Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the data samples.
        /// </summary>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="query">The time series query.</param>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>List of time series data samples.</returns>
        Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken);

        /// <summary>
        /// Saves the data samples.
        /// </summary>
        /// <param name="timeSeriesDataSamples">The time series data samples.</param>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Async task.</returns>
        Task SaveDataSamplesAsync(IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes the data samples.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Async task.</returns>
        Task DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken);
    }
}
