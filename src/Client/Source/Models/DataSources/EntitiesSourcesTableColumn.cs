using System.Globalization;
using System.Text.Json.Serialization;
using Force.DeepCloner;
using FendaVia.Influx.Client;
using FendaVia.Influx.Client.DataSources;

namespace FendaVia.Influx.Client.DataSources;

/// <summary>
/// Column definition for an entities table. Every member is a value type or a string, so the
/// shallow Clone shares no mutable state with the original.
/// </summary>
public class EntitiesSourcesTableColumn : ISimulationDataSource, IMultiScenarioDisplayDataSource
{
    public EntitiesSourcesTableColumn()
    {
        // Defaults to one-day buckets when the caller sets no period.
        AggregationPeriod = TimeSpan.FromDays(1);
        // Never null, but it is parsed as is by GetInfluxPeriodSpan, so a usable period must be
        // set before that call.
        QueryPeriod = string.Empty;
        // With None as the default, values are not aggregated unless a function is chosen.
        Aggregation = AggregationFunction.None;
    }

    /// <summary>
    /// Gets or sets the type of the table column.
    /// </summary>
    /// <value>The type.</value>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public EntitiesSourcesTableColumnType Type { get; set; }

    /// <summary>
    /// Gets or sets the name of the column.
    /// </summary>
    /// <value>The name.</value>
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the name of the group of the column.
    /// </summary>
    /// <value>The name.</value>
    public string? GroupName { get; set; }
    
    /// <summary>
    /// Gets or sets the name of the entity property.
    /// </summary>
    /// <value>The name of the property.</value>
    public string? PropertyName { get; set; }

    /// <summary>
    /// Gets or sets the time resolution
    /// </summary>
    /// <value>
    /// The time resolution
    /// </value>
    public TimeSpan AggregationPeriod { get; set; }

    /// <summary>
    /// Gets or sets the query period.
    /// </summary>
    /// <value>The query period</value>
    public string QueryPeriod { get; set; }

    /// <summary>
    /// Gets or sets the aggregation function.
    /// </summary>
    /// <value>
    /// The aggregation function.
    /// </value>
    public AggregationFunction Aggregation { get; set; }

    /// <summary>
    /// Gets or sets the aggregation forecast period.
    /// </summary>
    /// <value>The aggregation forecast period.</value>
    public TimeSpan AggregationForecastPeriod { get; set; }

    /// <summary>
    /// Gets or sets the simulation id
    /// </summary>
    public int? SimulationId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a multi scenario is supported
    /// </summary>
    public bool MultiScenarioDisplay { get; set; }

    /// <summary>
    /// Gets the influx period span.
    /// </summary>
    /// <returns>an InfluxPeriodSpan</returns>
    public InfluxPeriodSpan GetInfluxPeriodSpan() => InfluxPeriodSpan.Parse(QueryPeriod, CultureInfo.InvariantCulture);

    /// <summary>
    /// Clones the instance
    /// </summary>
    /// <returns>A shallow copy of the instance</returns>
    public EntitiesSourcesTableColumn Clone() => this.ShallowClone();
}
