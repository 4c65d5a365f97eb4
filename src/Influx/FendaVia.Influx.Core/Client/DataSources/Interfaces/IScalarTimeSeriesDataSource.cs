/*
 * Scalar time-series data source that also carries the multi-scenario flag; it resolves its series
 * from a data source context.
 */
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Client;

public interface IScalarTimeSeriesDataSource : IMultiScenarioDisplayDataSource
{
    bool IsQueryForecastData();
    ScalarTimeSeries GetScalarTimeSeries(IDataSourceContext context);
}
