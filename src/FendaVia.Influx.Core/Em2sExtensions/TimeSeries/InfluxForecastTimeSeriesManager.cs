/*
 * Serves forecast reads and writes by handing each call to the forecast manager the base class
 * provides for the given data container. Saving can also publish the saved samples as a
 * binary-samples event on the internal bus. A forecast query can be split into the intervals given
 * by the shared filtering options, run concurrently and merged back per time series.
 */
using Force.DeepCloner;
using Lordetro.Em2s.Bus;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.DataContainers;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Em2sExtensions.TimeSeries;

public sealed class InfluxForecastTimeSeriesManager : InfluxTimeSeriesManagerBase, ITimeSeriesForecastDataManager
{
    public InfluxForecastTimeSeriesManager(IInfluxTimeSeriesManagersFactory influxTimeSeriesManagerFactory,
        IInfluxSimulationManager influxSimulationManager, IInternalEventBus internalEventBus, ITimeSeriesDataContainerManager containerManager) : base(
        influxTimeSeriesManagerFactory.GetTimeSeriesManager(),
        influxTimeSeriesManagerFactory.GetTimeSeriesForecastManager(), influxSimulationManager, internalEventBus, containerManager)
    {
    }

    public Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync<TValue>(
        IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, TimeSeriesForecastDataIntervalQuery query,
        TimeSeriesDataContainer dataContainer,
        CancellationToken cancellationToken = new CancellationToken())
    {
        var retVal = GetTimeSeriesForecastManager(dataContainer).GetDataSamplesAsync(timeSeries, query, dataContainer, cancellationToken);
        return retVal;
    }

    public async Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(
        IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesForecastDataSamples,
        TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = new CancellationToken())
    {
        var savedDataSamples = await GetTimeSeriesForecastManager(dataContainer)
            .SaveDataSamplesAsync(timeSeriesForecastDataSamples, dataContainer, cancellationToken);

        // Publishing is skipped when there is no bus or when IsBinarySamples<TValue> is false.
        // ToBinaryDataSampleInfo throws for any value type other than TableField, SpatialField,
        // Vector2D and SpatialVector2DField.
        if (internalEventBus != null && this.IsBinarySamples<TValue>())
        {
            // Only each sample's Final value is converted, and each saved series becomes one entry
            // keyed by its id.
            var savedSamples = savedDataSamples.TimeSeries
                .Select(series => new SavedBinaryTimeSeriesDataSamplesInfo<TValue>(
                    series.TimeSeries.Id,
                    series.DataSamples
                        .Select(sample => sample.Final.ToBinaryDataSampleInfo())
                        .ToList())).ToList();

            await this.PublishSavedBinaryDataSamplesEventAsync(savedSamples, dataContainer,
                cancellationToken);
        }

        return savedDataSamples;
    }

    public async Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(
        IReadOnlyList<TimeSeriesBase> timeSeries, ForecastIntervalQuery query,
        TimeSeriesDataContainer dataContainer, 
        CancellationToken cancellationToken = default)
    {
        // With no filtering options or no sources, a single query covers the whole requested
        // range.
        if (InfluxAsyncQueryOptions.DataFilteringOptions == null ||
            InfluxAsyncQueryOptions.DataFilteringOptions?.Sources.Count == 0)
        {
             return await GetForecastsAsyncInternal(timeSeries, query, dataContainer,
                                cancellationToken).ConfigureAwait(false);
        }
        
        // The shared options are set to null while GetIntervalsFromSource runs and are put back
        // right after. That call therefore runs with no filtering active, and the later queries
        // see the options again.
        var temp = InfluxAsyncQueryOptions.DataFilteringOptions;
        InfluxAsyncQueryOptions.DataFilteringOptions = null;
        var intervals = temp
            .GetIntervalsFromSource(query.StartTime,
                query.EndTime);
        InfluxAsyncQueryOptions.DataFilteringOptions = temp;
        if (intervals.Count > 0)
        {
            // ToList starts every interval query before any is awaited. Each query is a deep
            // clone, so changing its bounds leaves the caller's query and the other intervals
            // untouched.
            var tasks = intervals.Select(interval =>
            {
                var newQuery = query.DeepClone();
                newQuery.StartTime = interval.Start;
                newQuery.EndTime = interval.End;

                return GetForecastsAsyncInternal(timeSeries, newQuery, dataContainer,
                    cancellationToken);
            }).ToList();
            
            // Results are keyed by the input series. Repeated entries in timeSeries make
            // ToDictionary throw, and a result for a series not in the input makes the indexer
            // below throw KeyNotFoundException.
            var results = timeSeries.ToDictionary<TimeSeriesBase, ITimeSeries, List<Forecast>>(ts => ts,
                _ => new List<Forecast>());

            // Tasks are awaited in interval order, so forecasts are appended in that order: with
            // intervals A then B, a series' list holds A's forecasts followed by B's.
            foreach (var task in tasks)
            {
                foreach (var ts in await task.ConfigureAwait(false))
                {
                    results[ts.TimeSeries].AddRange(ts.Forecasts);
                }
            }
            
            return  results.Select(ts =>
                new TimeSeriesForecasts(ts.Key, ts.Value)).ToList();
        }
        // When the sources yield no interval, no query runs and each series gets an empty forecast
        // list.
        return timeSeries.Select(ts => new TimeSeriesForecasts(ts, new List<Forecast>()))
                .ToList();
    }

    private Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsyncInternal(
        IReadOnlyList<TimeSeriesBase> timeSeries, ForecastIntervalQuery query, TimeSeriesDataContainer dataContainer,
        CancellationToken cancellationToken = default)
    {
        var retVal =
            GetTimeSeriesForecastManager(dataContainer)
                .GetForecastsAsync(timeSeries, query, dataContainer, cancellationToken);
        return retVal;
    }
}
