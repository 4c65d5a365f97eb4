using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Sorts the purge actions by the table of the time series repository they delete from: observed samples,
    /// forecasts (their samples go with them) or the history of either, double values or binary (serialized) values.
    /// </summary>
    public class PurgeActionsByTableFactory : IPurgeActionsByTableFactory
    {
        public List<PurgeActionsByTable> GetPurgeActionsByTables(List<PurgeAction> allPurgeActions)
        {
            var tables = new Dictionary<string, PurgeActionsByTable>(StringComparer.Ordinal);
            foreach (var action in allPurgeActions ?? new List<PurgeAction>())
            {
                if (action?.TimeSeries == null)
                {
                    continue;
                }

                string valueKind = action.TimeSeries.ValueType == typeof(double) ? "Double" : "Binary";
                string tableName;
                if (action.IsForecast)
                {
                    tableName = (action.IsHistorical ? "TimeSeriesForecastDataSampleHistory" : "TimeSeriesForecast") + valueKind;
                }
                else
                {
                    tableName = (action.IsHistorical ? "TimeSeriesDataSampleHistory" : "TimeSeriesDataSample") + valueKind;
                }

                if (!tables.TryGetValue(tableName, out var table))
                {
                    table = new PurgeActionsByTable(tableName);
                    tables.Add(tableName, table);
                }

                table.Add(action);
            }

            return tables.Values.ToList();
        }
    }
}
