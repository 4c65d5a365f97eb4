/*
 * Data source contract that returns time-series collection result items for a web data query,
 * evaluated within a data source context.
 */
using FendaVia.Influx.Em2sExtensions.Lifecycle;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Client;

public interface ICollectionDataSource
{
    TimeSeriesCollectionResultItem[] GetData(IInfluxDataSourceContext context, WebDataQuery query);
}
