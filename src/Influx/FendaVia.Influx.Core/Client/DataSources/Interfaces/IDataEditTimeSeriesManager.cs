/*
 * Asynchronous data-edit service. It reads time series for forms and their columns over a time
 * range, and saves time series edited in forms.
 */
using Lordetro.Em2s.Application.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Client;

public interface IDataEditTimeSeriesManager
{
    /// <summary>
    /// Results come back as a read-only list of FormDetailsResponse, one per form; the end time may
    /// be null.
    /// </summary>
    Task<IReadOnlyList<FormDetailsResponse>> GetTimeSeriesFromFormsAsync(IEnumerable<Guid> formIds, IEnumerable<FormColumnRequest> formColumns, TimeContext timeContext,
        DateTime startTime, DateTime? endTime = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Saving takes a form time-context request together with the per-form time series requests.
    /// </summary>
    Task SaveTimeSeriesAsync(FormItemsTimeContextRequest timeContext, IEnumerable<FormTimeSeriesRequest> formTimeSeriesList, CancellationToken cancellationToken = default);
}
