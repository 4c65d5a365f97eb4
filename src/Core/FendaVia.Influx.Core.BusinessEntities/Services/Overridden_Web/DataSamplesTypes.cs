namespace FendaVia.Influx
{
    using System.Runtime.Serialization;
    using FendaVia.Em2s;

    /// <summary>
    /// The data sample types used for combined data sources.
    /// </summary>
    [DataContract(Name = "DataSamplesTypes", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(ServiceResources), nameof(ServiceResources.DataSamplesTypes))]
    [System.Flags]
    public enum DataSamplesTypes
    {
        /// <summary>
        /// Observed data samples.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.Observed))]
        Observed = 0,

        /// <summary>
        /// Best forecast (both precise forecast and last foreast).
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.Best))]
        Best = Observed | 1,

        /// <summary>
        /// Last forecast (exclude precise forecast).
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.LastForecast))]
        LastForecast = 1 << 1,

        /// <summary>
        /// Precise forecast (exclude last forecast).
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.PreciseForecast))]
        PreciseForecast = 3,

        /// <summary>
        /// Hindcast data samples.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.Hindcast))]
        Hindcast = 4,

        /// <summary>
        /// Hindcast and forecast data samples.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.HindcastAndForecast))]
        HindcastAndForecast = 5
    }
}
