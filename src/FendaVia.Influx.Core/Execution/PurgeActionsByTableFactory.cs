using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Sorts the purge actions by the table of the time series repository they delete from: observed or forecast
    /// data, samples or their history, double values or binary (serialized) values.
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
                string forecastSamplesTableName = null;
                if (action.IsForecast)
                {
                    if (action.IsHistorical)
                    {
                        tableName = "TimeSeriesForecastDataSampleHistory" + valueKind;
                    }
                    else
                    {
                        tableName = "TimeSeriesForecast" + valueKind;
                        forecastSamplesTableName = "TimeSeriesForecastDataSample" + valueKind;
                    }
                }
                else
                {
                    tableName = (action.IsHistorical ? "TimeSeriesDataSampleHistory" : "TimeSeriesDataSample") + valueKind;
                }

                if (!tables.TryGetValue(tableName, out var table))
                {
                    table = new PurgeActionsByTable(tableName, forecastSamplesTableName);
                    tables.Add(tableName, table);
                }

                table.Add(action);
            }

            return tables.Values.ToList();
        }
    }
}
