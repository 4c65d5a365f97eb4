/*
 * Builds a table name from a value type name, for example Double gives TimeSeriesForecastDouble.
 */
namespace FendaVia.Em2s.TimeSeries.Sql;

public class InfluxTimeSeriesForecastTableDescription
{
    public InfluxTimeSeriesForecastTableDescription(string valueTypeName)
    {
        this.Name = $"TimeSeriesForecast{valueTypeName}";
    }
    public string Name { get; }
}
