namespace FendaVia.Influx
{
    using System;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;

    /// <summary>
    /// The data sample types used for DataEdit.
    /// </summary>
    [DataContract(Name = "DataEditFormDataSamplesTypes", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(ServiceResources), nameof(ServiceResources.DataSamplesTypes))]
    [Flags]
    public enum DataEditFormDataSamplesTypes
    {
        /// <summary>
        /// Observed data samples
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.Observed))]
        Observed = 0,


        /// <summary>
        /// Last forecast data samples
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.LastForecast))]
        LastForecast = 1 << 1,
    }
}
