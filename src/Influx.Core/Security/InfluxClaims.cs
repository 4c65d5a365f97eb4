namespace FendaVia.Influx.Security
{
    /// <summary>
    ///     Defines claim more specific to Influx context
    /// </summary>
    public static class InfluxClaims
    {
        /// <summary>
        ///     The instance role claim
        /// </summary>
        public const string InstanceRole = "InstanceRole";

        /// <summary>
        ///     The entity role claim
        /// </summary>
        public const string EntityRole = "EntityRole";
    }
}
