namespace FendaVia.Em2s
{
    /// <summary>
    /// Common constants in Em2s namespace.
    /// </summary>
    static internal class Em2sConstants
    {
        /// <summary>
        /// The data contract namespace.
        /// </summary>
        public const string Em2sXmlNamespace = "http://schemas.fendavia.com/em2s/1.0.0";

        /// <summary>
        /// The service data contract namespace.
        /// </summary>
        public const string Em2sServiceXmlNamespace = "http://schemas.fendavia.com/em2s/services/1.0.0";

        /// <summary>
        /// The data contract namespace.
        /// </summary>
        public const string DataContractNamespace = "http://schemas.lordetro.com/em2s/application/1.0.0";
    }
}
