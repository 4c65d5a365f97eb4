/*
 * Step type choices for a model input time series, with display names from EntitiesResources.
 */
using FendaVia.Em2s;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities;

/// <summary>
/// The contract namespace is the em2s one, unlike the influx namespace on the neighbouring entity
/// enums; changing it changes the XML namespace of serialized values.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesResources), "TimeSeriesStepType")]
public enum ModelInputTimeSeriesStepType
{
    /// <summary>
    /// Values are implicit, from NonStep at 0 to BackwardStep at 3, so inserting a member shifts
    /// every number after it.
    /// </summary>
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "TimeSeriesStepTypeNonStep")]
    NonStep,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "TimeSeriesStepTypeForwardStep")]
    ForwardStep,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "TimeSeriesStepTypeLinearSegment")]
    LinearSegment,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "TimeSeriesStepTypeBackwardStep")]
    BackwardStep
}
