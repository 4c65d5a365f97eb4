namespace FendaVia.Influx.Client
{
    /// <summary>
    /// Constants of the client web services.
    /// </summary>
    public static class ApiConstants
    {
        /// <summary>
        /// Namespace of the web services' DataContract (the client namespace).
        /// </summary>
        public const string WebServiceNamespace = Consts.ClientDataContractNamespace;
    }
}
