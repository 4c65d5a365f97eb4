/*
 * Lists periodic aggregation functions as a localized data-contract enum with explicit numbers: 1
 * to 4, then 6, 8 and 9.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.TimeSeries
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    public enum PeriodicAggregationFunction
    {
        /// <summary>
        /// Sum, Min, Max and Avg carry the same numbers as in InstantAggregationFunction, so
        /// casting Sum (1) from one enum to the other yields Sum. WeightedMean (6), Integral (8)
        /// and Variation (9) have no counterpart there.
        /// </summary>
        [EnumMember, LocalizableEnumMemberDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.Sum))]
        Sum = 1,

        [EnumMember, LocalizableEnumMemberDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.Min))]
        Min = 2,

        [EnumMember, LocalizableEnumMemberDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.Max))]
        Max = 3,

        [EnumMember, LocalizableEnumMemberDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.Avg))]
        Avg = 4,

        [EnumMember, LocalizableEnumMemberDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.WeightedMean))]
        WeightedMean = 6,

        [EnumMember, LocalizableEnumMemberDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.Integral))]
        Integral = 8,

        [EnumMember, LocalizableEnumMemberDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.Variation))]
        Variation = 9
    }
}
