/*
 * Scans every TimeSeriesBase in the execution entity store and returns, as a new list, the sources
 * that implement IDataConnectorTimeSeriesSource and whose DataConnector == the given one. OfType
 * also drops null sources.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using FendaVia.Influx.Execution;

namespace FendaVia.Em2s;

public static class DataConnectorExtensions
{
    public static IReadOnlyList<IDataConnectorTimeSeriesSource> GetTimeSeriesSources(this DataConnector dataConnector, IExecutionEntityStore entityStore)
    {
        ValidationHelper.IsNotNull(dataConnector);
        ValidationHelper.IsNotNull(entityStore);

        return entityStore.GetEntities<TimeSeriesBase>()
            .Select(ts => ts.Source)
            .OfType<IDataConnectorTimeSeriesSource>()
            .Where(s => s.DataConnector == dataConnector)
            .ToList();
    }
}
