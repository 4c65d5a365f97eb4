/*
 * Column kinds for an entities-sources table; the converter attribute makes System.Text.Json read
 * and write them as names rather than numbers.
 */
using System.Text.Json.Serialization;

namespace FendaVia.Influx.Client.DataSources;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum EntitiesSourcesTableColumnType
{
    Series,
    ScalarIndicator,
    InstantIndicator,
    StaticProperty,
    ExtendedProperty
}
