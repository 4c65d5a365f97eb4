namespace FendaVia.Influx
{
    using FendaVia.Em2s;
    using FendaVia.Em2s.Connectors;
    using FendaVia.Em2s.Net;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The data aggregation service function.
    /// </summary>
    [DataContract(Name = "AggregationFunction", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(ServiceResources), nameof(ServiceResources.AggregationFunction))]
    public enum AggregationFunction : int
    {
        /// <summary>
        /// We keep the original TS sample
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.AggregationNone))]
        None = 0,

        /// <summary>
        /// The data aggregation function is summing up values.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.Sum))]
        Sum,

        /// <summary>
        /// The data aggregation function is returning the minimum.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.Min))]
        Min,

        /// <summary>
        /// The data aggregation function is returning the maximum.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.Max))]
        Max,

        /// <summary>
        /// The data aggregation function is returning the average.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.Average))]
        Avg,

        /// <summary>
        /// The data aggregation function is cumulating values.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.IncrementalSum))]
        IncrementalSum,

        /// <summary>
        /// The data aggregation function is weighted mean of values.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.WeightedMean))]
        WeightedMean,

        /// <summary>
        /// The data aggregation function is getting the last value.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.LastValue))]
        LastValue,

        /// <summary>
        /// The data aggregation function is doing the integral of values with a linear interpolation.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.Integral))]
        Integral,
    }
}
