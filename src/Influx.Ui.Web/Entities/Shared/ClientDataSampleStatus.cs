namespace FendaVia.Influx.Client
{
    /// <summary>
    /// Explicit values 0 to 4, with Final as the default. Keep the numbers stable.
    /// </summary>
    public enum ClientDataSampleStatus
    {
        /// <summary>
        /// Final
        /// </summary>
        Final = 0,

        /// <summary>
        /// User
        /// </summary>
        User = 1,

        /// <summary>
        /// Reconstructed
        /// </summary>
        Reconstructed = 2,

        /// <summary>
        /// Estimated
        /// </summary>
        Estimated = 3,

        /// <summary>
        /// Raw
        /// </summary>
        Raw = 4
    }
}
