namespace FendaVia.Influx
{
    /// <summary>
    /// XML namespaces of the Influx DataContract.
    /// </summary>
    public static class Namespaces
    {
        /// <summary>
        /// Same value as InfluxNamespaces.Influx and InflexHelper.InfluxNamespace.
        /// </summary>
        public const string Influx = Consts.DataContractNamespace;
    }
}
