/*
 * Asynchronous data source contract that produces client named values for a web named-values query
 * within a data source context.
 */
using Lordetro.Em2s.Application.TimeSeries;
using FendaVia.Influx.Em2sExtensions.Lifecycle;
using FendaVia.Influx.Indicators;

namespace FendaVia.Influx.Client;

public interface INamedValueDataSource
{
    Task<IEnumerable<ClientNamedValue>> GetDataAsync(IInfluxDataSourceContext context, WebNamedValuesQuery query);
}
