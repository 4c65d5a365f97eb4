/*
 * Holds two flags enums for model inputs. One picks the aggregation function, and the other picks
 * the kind of data samples. Display names for both come from ServiceResources.
 */
using FendaVia.Em2s;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities;

/// <summary>
/// The contract name is fixed, and every value is explicit, so reordering members does not change
/// the numbers stored or sent.
/// </summary>
[DataContract(Name = "ModelInputAggregation", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(ServiceResources), "AggregationFunction")]
[Flags]
public enum ModelInputAggregation
{
    /// <summary>
    /// None is 0, so it is the default value of the type.
    /// </summary>
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(ServiceResources), "AggregationNone")]
    None = 0,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(ServiceResources), "Sum")]
    Sum = 1,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(ServiceResources), "Min")]
    Min = 2,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(ServiceResources), "Max")]
    Max = 3,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(ServiceResources), "Average")]
    Avg = 4,
    /// <summary>
    /// Integral is 6, and no member has the value 5.
    /// </summary>
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(ServiceResources), "Integral")]
    Integral = 6
}

/// <summary>
/// The contract name is fixed, and the values are explicit, as in the aggregation enum above.
/// </summary>
[DataContract(Name = "ModelInputDataSamplesTypes", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(ServiceResources), "DataSamplesTypes")]
[Flags]
public enum ModelInputDataSamplesTypes
{
    /// <summary>
    /// Observed is 0 and so the default value; Best is 1.
    /// </summary>
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(ServiceResources), "Observed")]
    Observed = 0,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(ServiceResources), "Best")]
    Best = 1
}
