namespace FendaVia.Influx.Configuration.Export
{
    /// <summary>
    /// An export the user can ask for, by its name.
    /// </summary>
    public class ConfigurationExportInfo
    {
        public string Name { get; set; }
    }
}
