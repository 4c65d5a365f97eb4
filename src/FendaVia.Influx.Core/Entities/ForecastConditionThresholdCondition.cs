/*
 * Comparison choices for a forecast threshold condition, with display names taken from
 * SystemResources.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities;

[DataContract(Name = "ForecastConditionThresholdCondition", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(SystemResources), "ForecastConditionThresholdCondition")]
public enum ForecastConditionThresholdCondition
{
    /// <summary>
    /// GreaterOrEqual is 0, so it is the default value of the type.
    /// </summary>
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(SystemResources), "GreaterOrEqual")]
    GreaterOrEqual,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(SystemResources), "LowerOrEqual")]
    LowerOrEqual
}
