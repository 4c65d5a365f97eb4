namespace FendaVia.Influx
{
    /// <summary>
    /// DataContract namespaces of the Influx entities and configuration.
    /// </summary>
    public static class Constants
    {
        public const string SchemaNamespace = Consts.DataContractNamespace;

        public const string InfluxNamespace = Consts.DataContractNamespace;

        public const string ConfigurationNamespace = "http://schemas.fendavia.com/influx/configuration/1.0.0";
    }
}
