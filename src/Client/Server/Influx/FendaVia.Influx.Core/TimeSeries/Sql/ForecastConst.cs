/*
 * Declares asynchronous deletion of whole forecasts or of forecast samples for one time series
 * across a set of data container ids, plus a two-value time comparison kind.
 */
namespace FendaVia.Em2s.TimeSeries.Sql
{
    public enum ForecastDeletionTimeQueryType
    {
        Equals, LessOrEquals
    }

    public interface IInfluxForecastsSqlRepository
    {
        /// <summary>
        /// Omitting the token passes the default token, which can never be cancelled.
        /// </summary>
        System.Threading.Tasks.Task DeleteForecastsAsync(ForecastDeletionCriteria deletionCriteria, TimeSeriesBase timeSeriesBase, System.Collections.Generic.IEnumerable<int> dataContainersId, System.Threading.CancellationToken cancellationToken = default);

        System.Threading.Tasks.Task DeleteForecastsSamplesAsync(ForecastSamplesDeletionCriteria deletionCriteria, TimeSeriesBase timeSeriesBase, System.Collections.Generic.IEnumerable<int> dataContainersId, System.Threading.CancellationToken cancellationToken = default);
    }
}
