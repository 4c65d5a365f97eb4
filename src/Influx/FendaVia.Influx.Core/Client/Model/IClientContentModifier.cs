/*
 * Async hooks that modify client JSON for charts and table widgets, given the matching model
 * objects and the simulations involved.
 */
using System.Text.Json.Nodes;

namespace FendaVia.Influx.Client;

public interface IClientContentModifier
{
    Task ProcessChartAsync(JsonNode seriesJsonArray, IEnumerable<ChartSerie> chartSeries, IInfluxSimulation[] simulations);

    Task ProcessTableWidgetAsync(JsonNode tablesJsonNode, TableWidget tableWidget, IInfluxSimulation[] simulations);
}
