namespace FendaVia.Influx
{
    /// <summary>
    /// Names shared by the event type configurations.
    /// </summary>
    public static class InflexHelper
    {
        /// <summary>
        /// Namespace of the Influx DataContract.
        /// </summary>
        public const string InfluxNamespace = Consts.DataContractNamespace;
    }
}
