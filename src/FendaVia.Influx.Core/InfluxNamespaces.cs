namespace FendaVia.Influx
{
    /// <summary>
    /// XML namespaces of the Influx DataContract.
    /// </summary>
    public static class InfluxNamespaces
    {
        /// <summary>
        /// Both constants hold the same namespace, so contracts using either serialize alike.
        /// </summary>
        public const string Influx = Consts.DataContractNamespace;

        public const string Influx10Namespace = Consts.DataContractNamespace;
    }
}
