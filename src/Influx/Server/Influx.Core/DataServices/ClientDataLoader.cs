using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.DataServices
{
    /// <summary>
    /// Load data samples for a client request on a time series.
    /// </summary>
    public static class ClientDataLoader
    {
        /// <summary>
        /// Loads the observed data samples for the given query on the time series.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="dataSampleConverter">The data sample converter.</param>
        /// <param name="includePrevious">A value indicating whether to include previous sample before the query.</param>
        /// <returns>An array of data sample</returns>
        public static List<ClientDoubleDataSample> GetDataSamples(
            ClientDataSampleQuery query, ScalarTimeSeries timeSeries, IFormattedDataSampleConverter dataSampleConverter, bool includePrevious = true)
        {
            // Blocks the calling thread until the async load finishes. GetResult rethrows the
            // original exception rather than an AggregateException.
            return GetDataSamplesAsync(query, timeSeries, dataSampleConverter, includePrevious).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Loads the observed data samples for the given query on the spatial time series.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="compression">The compression of the grid property.</param>
        /// <returns>An array of data sample</returns>
        public static List<ClientSpatialDataSample> GetDataSamples(
            ClientDataSampleQuery query, SpatialTimeSeries timeSeries, GridCompression compression)
        {
            return GetDataSamplesAsync(query, timeSeries, compression).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Loads the observed data samples for the given query on the spatial time series.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <returns>An array of data sample</returns>
        public static DataSample<SpatialField>[] GetDataSamples(ClientDataSampleQuery query, SpatialTimeSeries timeSeries)
        {
            return GetDataSamplesAsync(query, timeSeries).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Loads the observed data samples for the given query on the spatial time series.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <returns>An array of data sample</returns>
        public static DataSample<SpatialVector2DField>[] GetDataSamples(
            ClientDataSampleQuery query, SpatialVector2DTimeSeries timeSeries)
        {
            return GetDataSamplesAsync(query, timeSeries).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Loads the observed data samples for the given query on the time series.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="includePrevious">A value indicating whether to include previous sample before the query.</param>
        /// <returns>An array of data sample</returns>
        public static List<DataSample<TableField>> GetDataSamples(
            ClientDataSampleQuery query, TableTimeSeries timeSeries, bool includePrevious = true)
        {
            return GetDataSamplesAsync(query, timeSeries, includePrevious).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Loads the observed data samples for the given query on the time series.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="includePrevious">A value indicating whether to include previous sample before the query.</param>
        /// <returns>An array of data sample</returns>
        public static async Task<List<DataSample<TableField>>> GetDataSamplesAsync(
            ClientDataSampleQuery query, TableTimeSeries timeSeries, bool includePrevious = true)
        {
            // Table samples are filtered by status, but they are neither aggregated nor scaled.
            var dataSamples = await LoadDataSamplesAsync(query, timeSeries, includePrevious).ConfigureAwait(false);
            var filteredSamples = FilterDataSamples(dataSamples, query);
            return filteredSamples;
        }

        public static async Task<List<ClientDoubleDataSample>> GetDataSamplesAsync(ClientDataSampleQuery query, ScalarTimeSeries timeSeries,
            IFormattedDataSampleConverter dataSampleConverter, bool includePrevious = true)
        {
            var dataSamples = await GetFormatedDataSamplesAsync(query, timeSeries, dataSampleConverter, includePrevious).ConfigureAwait(false);
            return dataSamples.Select(d => new ClientDoubleDataSample(d)).ToList();
        }

        /// <summary>
        /// Loads the observed data samples for the given query on the time series.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="dataSampleConverter">The data sample converter.</param>
        /// <param name="includePrevious">A value indicating whether to include previous sample before the query.</param>
        /// <returns>An array of data sample</returns>
        public static async Task<FormattedDataSample<double>[]> GetFormatedDataSamplesAsync(
            ClientDataSampleQuery query, ScalarTimeSeries timeSeries, IFormattedDataSampleConverter dataSampleConverter, bool includePrevious = true)
        {
            // Status filtering runs before aggregation, so aggregates are computed only from
            // samples of the requested status.
            var dataSamples = await LoadDataSamplesAsync(query, timeSeries, includePrevious).ConfigureAwait(false);
            var filteredSamples = FilterDataSamples(dataSamples, query);
            var aggregatedSamples = AggregateDataSamples(filteredSamples.ToArray(), query);
            return aggregatedSamples.Select(d => dataSampleConverter.GetFormattedDataSample(timeSeries, d)).ToArray();
        }


        /// <summary>
        /// Aggregation over the query period comes first, then optional simplification over the
        /// query window. Scale and offset are applied last.
        /// </summary>
        public static DataSample<double>[] AggregateDataSamples(DataSample<double>[] dataSamples, ClientDataSampleQuery query)
        {
            var aggregatedSamples = InfluxDataSampleHelper.AggregateValidDataSamples(
                ComputePeriod.Create(query.StartTime, query.EndTime, query.AggregationPeriod), query.Aggregation, dataSamples, CancellationToken.None);

            var simplify = !query.DisableSimplification;
            if (simplify)
            {
                aggregatedSamples = InfluxDataSampleHelper.SimplifyDataSample(query.StartTime, query.EndTime, aggregatedSamples);
            }

            return InfluxDataSampleHelper.ApplyDataScale(query.DataScale, query.DataOffset, aggregatedSamples);
        }

        /// <summary>
        /// Loads the observed data samples for the given query on the time series.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="compression">The compression of the grid property.</param>
        /// <returns>An array of data sample</returns>
        public static async Task<List<ClientSpatialDataSample>> GetDataSamplesAsync(
            ClientDataSampleQuery query, SpatialTimeSeries timeSeries, GridCompression compression)
        {
            var dataSamples = await GetDataSamplesAsync(query, timeSeries);
            return dataSamples.Select(d => new ClientSpatialDataSample(d, compression)).ToList();
        }

        /// <summary>
        /// Loads the observed data samples for the given query on the spatial time series.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <returns>An array of data sample</returns>
        public static async Task<DataSample<SpatialField>[]> GetDataSamplesAsync(ClientDataSampleQuery query, SpatialTimeSeries timeSeries)
        {
            // Spatial loads never include the previous sample, skip status filtering and are never
            // simplified.
            var dataSamples = await LoadDataSamplesAsync(query, timeSeries, false).ConfigureAwait(false);
            dataSamples = InfluxDataSampleHelper.AggregateValidDataSamples(
                ComputePeriod.Create(query.StartTime, query.EndTime, query.AggregationPeriod), query.Aggregation, dataSamples, CancellationToken.None);
            return InfluxDataSampleHelper.ApplyDataScale(query.DataScale, query.DataOffset, dataSamples);
        }

        /// <summary>
        /// Loads the observed data samples for the given query on the time series.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <returns>An array of data sample</returns>
        public static async Task<DataSample<SpatialVector2DField>[]> GetDataSamplesAsync(
            ClientDataSampleQuery query, SpatialVector2DTimeSeries timeSeries)
        {
            var dataSamples = await LoadDataSamplesAsync(query, timeSeries, false).ConfigureAwait(false);
            dataSamples = InfluxDataSampleHelper.AggregateValidDataSamples(
                ComputePeriod.Create(query.StartTime, query.EndTime, query.AggregationPeriod), query.Aggregation, dataSamples, CancellationToken.None);
            return InfluxDataSampleHelper.ApplyDataScale(query.DataScale, query.DataOffset, dataSamples);
        }


        /// <summary>
        /// Converts the DataSampleStatus from API to Backend.
        /// </summary>
        /// <returns>The data status for backend.</returns>
        /// <param name="status">The data status in API.</param>
        public static DataSampleStatus ConvertClientDataSampleStatus(ClientDataSampleStatus status)
        {
            // Final and Raw both map to Raw. An unrecognised status yields null, and
            // FilterDataSamples then returns every sample.
            switch (status)
            {
                case ClientDataSampleStatus.Final:
                case ClientDataSampleStatus.Raw:
                    return DataSampleStatus.Raw;
                case ClientDataSampleStatus.Estimated:
                    return DataSampleStatus.Estimated;
                case ClientDataSampleStatus.Reconstructed:
                    return DataSampleStatus.Reconstructed;
                case ClientDataSampleStatus.User:
                    return DataSampleStatus.User;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Converts the DataSampleStatus from Backend to API.
        /// </summary>
        /// <returns>The data status for API.</returns>
        /// <param name="status">The data status in backend.</param>
        public static ClientDataSampleStatus ConvertClientDataSampleStatus(DataSampleStatus status)
        {
            // This reverse mapping is lossy. Final is never produced, and any other status, null
            // included, falls back to Raw.
            if (status == DataSampleStatus.Raw)
                return ClientDataSampleStatus.Raw;
            if (status == DataSampleStatus.Estimated)
                return ClientDataSampleStatus.Estimated;
            if (status == DataSampleStatus.Reconstructed)
                return ClientDataSampleStatus.Reconstructed;
            if (status == DataSampleStatus.User)
                return ClientDataSampleStatus.User;
            return ClientDataSampleStatus.Raw;
        }

        /// <summary>
        /// Final returns a copy of every sample unchanged. Any other status keeps samples whose own
        /// status matches it, plus one sample built from each sample's record for that status. A
        /// sample that matches both ways contributes two entries. The merged list is sorted by
        /// time.
        /// </summary>
        private static List<DataSample<T>> FilterDataSamples<T>(DataSample<T>[] dataSamples, ClientDataSampleQuery query)
        {
            var filteredDataSamples = dataSamples.ToList();
            if (query.Status != ClientDataSampleStatus.Final)
            {
                var convertedStatus = ConvertClientDataSampleStatus(query.Status);
                if (convertedStatus != null)
                {
                    var sourceResultData =
                                filteredDataSamples.Where(e => e.Status == convertedStatus);
                    var processedResultData =
                                filteredDataSamples.Where(
                                    e => e.RecordByStatus.Contains(convertedStatus)).Select(
                                    sample => sample.RecordByStatus[convertedStatus].Create().Build());
                    var aggregatedSample = new List<DataSample<T>>(sourceResultData);
                    aggregatedSample.AddRange(processedResultData);
                    filteredDataSamples = aggregatedSample.OrderBy(ds => ds.Time).ToList();
                }
            }
            return filteredDataSamples;
        }

        internal static Task<DataSample<T>[]> LoadDataSamplesAsync<T>(
            ClientDataSampleQuery query, TimeSeriesBase<T> timeSeries, bool includePrevious)
        {
            // The shifted forecast time is used only by the forecast and hindcast query types.
            var forecastTime = query.ForecastTime + query.TimeShift;
            var start = query.StartTime;
            var end = query.EndTime;
            // The Status flag is requested only when a status other than Final is queried, which
            // is when FilterDataSamples will look at statuses.
            var statuses = query.Status != ClientDataSampleStatus.Final;
            var flags = statuses ? TimeSeriesExtensionQueryFlags.Status : TimeSeriesExtensionQueryFlags.Empty;

            switch (query.DataSamplesType)
            {
                case DataSamplesTypes.Observed: return timeSeries.GetDataSamplesAsync(start, end, includePrevious, flags);
                case DataSamplesTypes.Best: return timeSeries.GetBestDataSamplesAsync(start, end, includePrevious, true, flags);
                case DataSamplesTypes.LastForecast: return timeSeries.GetLastForecastDataSamplesAsync(start, end, forecastTime, flags);
                // PreciseForecast and HindcastAndForecast always pass Empty flags, whatever status
                // is queried.
                case DataSamplesTypes.PreciseForecast: return timeSeries.GetForecastDataSamplesAsync(start, end, forecastTime, TimeSeriesExtensionQueryFlags.Empty);
                // Hindcast ends at the shifted forecast time, and query.EndTime is ignored.
                case DataSamplesTypes.Hindcast: return timeSeries.GetDataSamplesAsync(start, forecastTime, includePrevious, flags);
                case DataSamplesTypes.HindcastAndForecast: return timeSeries.GetHindcastAndForecastDataSamplesAsync(start, end, forecastTime, includePrevious, TimeSeriesExtensionQueryFlags.Empty);
                // This method is not async, so an unsupported type throws at call time instead of
                // returning a faulted task.
                default: throw new NotSupportedException();
            }
        }
    }
}
