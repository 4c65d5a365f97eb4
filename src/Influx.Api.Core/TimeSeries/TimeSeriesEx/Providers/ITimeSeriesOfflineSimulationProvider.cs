/*
 * Asynchronously loads typed data samples of a time series between a start and an end time. Each
 * query also takes an optional validity filter, extension query flags and an optional snapshot
 * time. The variants differ in what else they take: a flag to include the previous sample, a
 * forecast time, or several forecasts with a maximum lookup period.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;
using System.Threading.Tasks;

namespace FendaVia.Influx
{
    /// <summary>
    /// Basic functionality.
    /// </summary>
    public interface ITimeSeriesOfflineSimulationProvider
    {
        Task<DataSample<T>[]> GetDataSamplesUsingValidityAsync<T>(TimeSeriesBase<T> timeSeries, DateTime startTime, DateTime endTime, bool includePrevious, bool? isValid, TimeSeriesExtensionQueryFlags options, DateTime? snapshotTime);

        /// <summary>
        /// Takes a forecast time where the first query takes the includePrevious flag.
        /// </summary>
        Task<DataSample<T>[]> GetLastForecastDataSamplesUsingValidityAsync<T>(TimeSeriesBase<T> timeSeries, DateTime startTime, DateTime endTime, DateTime forecastTime, bool? isValid, TimeSeriesExtensionQueryFlags options, DateTime? snapshotTime);

        // Requêtes plus complexes.
        Task<DataSample<T>[]> GetBestDataSamplesUsingValidityAsync<T>(TimeSeriesBase<T> timeSeries, DateTime startTime, DateTime endTime, bool includePrevious, bool loadMultipleForecasts, TimeSpan maximumLookupPeriod, bool? isValid, TimeSeriesExtensionQueryFlags options, DateTime? snapshotTime);
    }
}
