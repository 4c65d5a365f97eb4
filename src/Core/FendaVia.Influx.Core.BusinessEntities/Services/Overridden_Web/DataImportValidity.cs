namespace FendaVia.Influx
{
    using FendaVia.Em2s;
    using System.Runtime.Serialization;

    /// <summary>
    /// Enumeration of all validity.
    /// </summary>
    [DataContract(Name = "DataImportValidity", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Validity))]
    public enum DataImportValidity
    {
        /// <summary>
        /// Raw data coming directly from import
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Raw))]
        Raw,

        /// <summary>
        /// Valid data.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Valid))]
        Valid,
    }
}
