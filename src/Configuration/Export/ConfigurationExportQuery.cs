namespace FendaVia.Influx.Configuration.Export
{
    /// <summary>
    /// The exports a user asks for, by name.
    /// </summary>
    public class ConfigurationExportQuery
    {
        public string[] Names { get; set; } = System.Array.Empty<string>();
    }
}
