/*
 * Generic form-side time series access. It reads the observed and forecast samples of one time
 * series, tagged by form column ID, and updates time series from form requests.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Client;

public interface IFormTimeSeriesManager
{
    /// <summary>
    /// T is the sample value type of the time series and sets the element type of the returned
    /// samples.
    /// </summary>
    Task<IReadOnlyList<DataSamplesWithColumnId<T>>> GetObservedAndForecastDataSamplesWithColumnIdAsync<T>(
        TimeSeriesBase<T> timeSeriesBase, IEnumerable<FormColumnRequest> formColumns, TimeContext timeContext,
        DateTime startTime, DateTime? endTime = null, CancellationToken cancellationToken = default);

    Task UpdateTimeSeriesAsync(FormItemsTimeContextRequest formTimeContext, IReadOnlyList<FormTimeSeriesRequest> formTimeSeriesList, CancellationToken cancellationToken = default);
}
