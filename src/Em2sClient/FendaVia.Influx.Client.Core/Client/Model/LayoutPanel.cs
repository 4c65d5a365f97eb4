using FendaVia.Em2s;
using Lordetro.Em2s.Application.Entities.Layouts;
using System.Text.Json.Serialization;

namespace FendaVia.Influx.Client;

public enum WidgetDisplayConfigurationSize
{
    Small,
    Medium,
    Large,
    FixedSmall
}
