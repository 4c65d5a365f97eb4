namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Constants of the Influx entities.
    /// </summary>
    public static class InfluxEntityConstants
    {
        public const string Namespace = Consts.DataContractNamespace;
    }
}
