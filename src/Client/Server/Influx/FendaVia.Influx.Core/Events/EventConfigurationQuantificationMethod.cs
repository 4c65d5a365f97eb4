namespace FendaVia.Influx
{
    using FendaVia.Influx.Events;
    using System;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;

    /// <summary>
    /// Defines the quantification type of an event.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventConfigurationQuantificationMethod))]
    public enum EventConfigurationQuantificationMethod
    {
        /// <summary>
        /// The average mean for data samples severities computed with simple mean and time weighted.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.Average))]
        Average,

        /// <summary>
        /// The minimum of the data samples.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.Min))]
        Min,

        /// <summary>
        /// The maximum of the data samples.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.Max))]
        Max,

        /// <summary>
        /// The weighted mean of the data samples.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.WeightedMean))]
        WeightedMean,

        /// <summary>
        /// The sum of the data samples.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.Sum))]
        Sum,

        /// <summary>
        /// The number of the data samples.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.Count))]
        Count,

        /// <summary>
        /// The integral of the data samples.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.Integral))]
        Integral
    }
}
