namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// DataContract namespaces (version 1.0.0) of the model entities and of the configuration.
    /// </summary>
    public static class InfluxDataContext
    {
        public const string InfluxDataContextVersion1_0_0 = Consts.DataContractNamespace;

        public const string ConfigurationDataContractVersion1_0_0 = Constants.ConfigurationNamespace;
    }
}
