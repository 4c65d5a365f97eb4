namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Well known names of the entities.
    /// </summary>
    public static class WellKnownNames
    {
        /// <summary>
        /// XML namespace of the entities' DataContract.
        /// </summary>
        public const string EntitiesXmlNamespace = Consts.DataContractNamespace;
    }
}
