namespace FendaVia.Influx
{
    /// <summary>
    /// Constants of the Influx types that extend the Em2s ones.
    /// </summary>
    public static class Em2sInfluxConstants
    {
        /// <summary>
        /// Same value as Consts.DataContractNamespace, so the extending types share the Em2s
        /// contract namespace.
        /// </summary>
        public const string Namespace = Consts.DataContractNamespace;
    }
}
