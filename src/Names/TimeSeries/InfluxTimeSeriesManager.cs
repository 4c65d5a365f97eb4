/*
 * Routes time-series work to the manager that GetTimeSeriesManager returns for each data
 * container, and adds two behaviours on top. Saving binary samples also publishes a saved-samples
 * event, but only when an event bus was supplied. Reads check the shared
 * InfluxAsyncQueryOptions.DataFilteringOptions. When it has sources, the requested time is
 * narrowed to the intervals those sources yield. Each interval is queried on its own, and the
 * results are merged per series, with missing-sample markers at the gaps.
 */
using Force.DeepCloner;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Bus;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.Em2sExtensions.TimeSeries
{
    public class InfluxTimeSeriesManager : InfluxTimeSeriesManagerBase, ITimeSeriesManager
    {
        #region Constructors

        /// <summary>
        /// Asks the factory once for the plain and forecast managers and hands them, with the other
        /// services, to the base class.
        /// </summary>
        public InfluxTimeSeriesManager(IInfluxTimeSeriesManagersFactory influxTimeSeriesManagerFactory,
            IInfluxSimulationManager influxSimulationManager,
            IInternalEventBus internalEventBus,
            ITimeSeriesDataContainerManager containerManager) :
            base(influxTimeSeriesManagerFactory.GetTimeSeriesManager(),
                influxTimeSeriesManagerFactory.GetTimeSeriesForecastManager(),
                influxSimulationManager,
                internalEventBus,
                containerManager)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Like the other pass-through methods here, this resolves the manager for the container on
        /// every call and forwards all arguments unchanged.
        /// </summary>
        public Task<ITimeSeriesProperties> GetPropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries,
            TimeSeriesDataContainer dataContainer,
            CancellationToken cancellationToken = default)
        {
            return GetTimeSeriesManager(dataContainer).GetPropertiesAsync(timeSeries, dataContainer,
                cancellationToken);
        }

        public Task SavePropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries,
            ITimeSeriesPersistableProperties properties,
            TimeSeriesDataContainer dataContainer,
            CancellationToken cancellationToken = default)
        {
            return GetTimeSeriesManager(dataContainer).SavePropertiesAsync(timeSeries,
                properties,
                dataContainer,
                cancellationToken);
        }

        public async Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(
            IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples,
            TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            SavedDataSamplesResult<TValue> savedDataSamples = await GetTimeSeriesManager(dataContainer)
                .SaveDataSamplesAsync(timeSeriesDataSamples, dataContainer, cancellationToken);
            // The event is published only after the save has completed, and only when a bus exists
            // and IsBinarySamples reports TValue as a binary sample type.
            if (internalEventBus != null && IsBinarySamples<TValue>())
            {
                // Builds one entry per saved series, keyed by its Id, with each sample's Final
                // value turned into binary sample info.
                var binarySamples = savedDataSamples.TimeSeries.Select(series =>
                        new SavedBinaryTimeSeriesDataSamplesInfo<TValue>(((ITimeSeries)series.TimeSeries).Id,
                            series.DataSamples.Select(sample => sample.Final.ToBinaryDataSampleInfo()).ToList()))
                    .ToList();
                await PublishSavedBinaryDataSamplesEventAsync(binarySamples, dataContainer, cancellationToken);
            }
            // The saved result is returned whether or not an event was published.
            return savedDataSamples;
        }

        public Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(
            TimeSeriesDataSamplesDeletionCriteria criteria,
            TimeSeriesDataSamplesDeletionOptions options,
            TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            return GetTimeSeriesManager(dataContainer).DeleteDataSamplesAsync(criteria,
                options, dataContainer, cancellationToken);
        }

        public Task DeleteDataSamplesStatusRecordsAsync(
            TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria,
            TimeSeriesDataSamplesStatusRecordsDeletionOptions options,
            TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            return GetTimeSeriesManager(dataContainer).DeleteDataSamplesStatusRecordsAsync(criteria,
                options, dataContainer, cancellationToken);
        }

        public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(
            IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query,
            TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            // With no filtering options, or options with no sources, the query goes straight to
            // the resolved manager.
            if (InfluxAsyncQueryOptions.DataFilteringOptions == null ||
                InfluxAsyncQueryOptions.DataFilteringOptions?.Sources.Count == 0)
            {
                return await GetDataSamplesAsyncInternal(timeSeries, query, dataContainer, cancellationToken);
            }
            var dataFiltering = InfluxAsyncQueryOptions.DataFilteringOptions;
            // The options are cleared only while the intervals are computed, and are restored
            // right after, before any data query runs.
            InfluxAsyncQueryOptions.DataFilteringOptions = null;
            // The window is the one second ending at query.Time. For example, with Time at t=100
            // the window is 99 to 100, and if the last interval found ends at 99.6 the query is
            // reissued at 99.6.
            IReadOnlyList<FiniteIntervalTime> intervals =
                dataFiltering.GetIntervalsFromSource(query.Time.AddSeconds(-1),
                    query.Time);
            InfluxAsyncQueryOptions.DataFilteringOptions = dataFiltering;
            if (intervals.Count > 0)
            {
                // Deep-cloning leaves the caller's query object with its original Time.
                var instantQuery = query.DeepClone<InstantTimeSeriesQuery>();
                instantQuery.Time = intervals.Last().End;
                return await GetDataSamplesAsyncInternal(timeSeries, instantQuery, dataContainer, cancellationToken);
            }

            // No interval in the window means no data, so each requested series gets an empty
            // sample list.
            return timeSeries.Select(ts => new TimeSeriesDataSamples<TValue>(ts, new List<DataSample<TValue>>()))
                .ToList();
        }

        public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(
            IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query,
            TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            if (InfluxAsyncQueryOptions.DataFilteringOptions == null ||
                InfluxAsyncQueryOptions.DataFilteringOptions?.Sources.Count == 0)
            {
                return await GetDataSamplesAsyncInternal(timeSeries, query, dataContainer, cancellationToken);
            }
            var dataFiltering = InfluxAsyncQueryOptions.DataFilteringOptions;
            InfluxAsyncQueryOptions.DataFilteringOptions = null;
            IReadOnlyList<FiniteIntervalTime> intervals = dataFiltering
                .GetIntervalsFromSource(query.StartTime, query.EndTime);

            if (intervals.Count > 0)
            {
                // ToList starts every per-interval query at once, each on its own deep clone
                // bounded to one interval, and the tasks are awaited later during the merge.
                var interrogationPeriodsTasks = intervals.Select(interval =>
                    {
                        var updateQuery = query.DeepClone<IntervalTimeSeriesQuery>();

                        updateQuery.StartTime = interval.Start;
                        updateQuery.EndTime = interval.End;

                        return GetDataSamplesAsyncInternal(timeSeries, updateQuery,
                            dataContainer, cancellationToken);
                    })
                    .ToList();

                // The original query bounds are passed on so the merge can tell which interval
                // edges are inner gaps.
                return await MergeIntervalsAsync(timeSeries, interrogationPeriodsTasks,
                    intervals, query);
            }

            // Restores the filtering options before returning an empty sample list for each
            // series.
            InfluxAsyncQueryOptions.DataFilteringOptions = dataFiltering;
            return timeSeries.Select(ts => new TimeSeriesDataSamples<TValue>(ts, new List<DataSample<TValue>>()))
                .ToList();
        }

        /// <summary>
        /// Example: for a query from 0 to 100 with intervals 10–30 and 50–100, the first interval's
        /// samples get missing markers at 9 and 31. The second gets one at 49 only, because it ends
        /// at the query end.
        /// </summary>
        private static async Task<List<TimeSeriesDataSamples<TValue>>> MergeIntervalsAsync<TValue>(
            IReadOnlyList<ITimeSeries<TValue>> timeSeries, IReadOnlyList<Task<
                IReadOnlyList<TimeSeriesDataSamples<TValue>>>> inputData,
            IReadOnlyList<FiniteIntervalTime> intervals,
            IntervalTimeSeriesQuery query)
        {
            // Keys are the requested series, so a duplicate in the input makes ToDictionary throw.
            // Every series returned by a task must match one of these keys, or the indexer below
            // throws.
            Dictionary<ITimeSeries<TValue>, List<DataSample<TValue>>> results =
                timeSeries.ToDictionary(ts => ts, _ => new List<DataSample<TValue>>());
            for (var i = 0; i < inputData.Count; i++)
            {
                var currentData = inputData[i];
                FiniteIntervalTime interval = intervals[i];
                // Tasks are awaited in interval order, so each series' samples are appended
                // interval by interval.
                foreach (TimeSeriesDataSamples<TValue> ts in await currentData)
                {
                    List<DataSample<TValue>> aux = ts.DataSamples.ToList();

                    // A series with no samples in an interval adds neither samples nor markers for
                    // it.
                    if (aux.Count > 0)
                    {
                        // The marker sits one second before the interval start, and is added only
                        // when the interval starts after the query start.
                        if (interval.Start > query.StartTime)
                        {
                            aux.Insert(0, DataSample<TValue>.CreateMissing(interval.Start.AddSeconds(-1)));
                        }

                        // Likewise, a trailing marker one second past the end is added only when
                        // the interval ends before the query end.
                        if (interval.End < query.EndTime)
                        {
                            aux.Add(DataSample<TValue>.CreateMissing(interval.End.AddSeconds(1)));
                        }

                        results[ts.TimeSeries].AddRange(aux);
                    }
                }
            }

            // Each requested series appears in the result, with an empty list if no interval
            // returned samples for it.
            return results.Select(ts => new TimeSeriesDataSamples<TValue>(ts.Key, ts.Value)).ToList();
        }

        /// <summary>
        /// Both internal overloads resolve the manager for the container and forward the query.
        /// Only this instant overload gives the token a default.
        /// </summary>
        private Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsyncInternal<
            TValue>(IReadOnlyList
                <TimeSeriesBase<TValue>> timeSeries, InstantTimeSeriesQuery query,
            TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
        {
            return GetTimeSeriesManager(dataContainer).GetDataSamplesAsync(timeSeries, query, dataContainer,
                cancellationToken);
        }

        private Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsyncInternal<
            TValue>(IReadOnlyList
                <TimeSeriesBase<TValue>> timeSeries, IntervalTimeSeriesQuery query,
                TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken)
        {
            return GetTimeSeriesManager(dataContainer).GetDataSamplesAsync(timeSeries, query, dataContainer,
                cancellationToken);
        }

        #endregion
    }
}
