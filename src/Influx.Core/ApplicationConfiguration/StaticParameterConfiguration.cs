namespace FendaVia.Influx.ApplicationConfiguration;

/// <summary>
/// A static parameter that the EntityModel.config file declares for an entity type: its name, its type (a
/// <c>StaticParameterType</c> name) and its default value, as written in the file.
/// </summary>
public class StaticParameterConfiguration
{
    public string Name { get; set; }

    public string Type { get; set; }

    public string Value { get; set; }
}
