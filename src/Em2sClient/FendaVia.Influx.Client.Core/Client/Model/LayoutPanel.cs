/*
 * Display sizes a widget can take, with implicit values starting at 0 for Small.
 */
using FendaVia.Em2s;
using System.Text.Json.Serialization;

namespace FendaVia.Influx.Client;

public enum WidgetDisplayConfigurationSize
{
    Small,
    Medium,
    Large,
    FixedSmall
}
