/*
 * Holds two data-contract enums with localized display names. FlowType selects a kind of flow, and
 * FlowAndVolumesType selects between incoming and outgoing flow.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities;

/// <summary>
/// The Name argument fixes the serialized contract name, so renaming the CLR type leaves serialized
/// data unchanged.
/// </summary>
[DataContract(Name = "FlowType", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesResources), "FlowType")]
public enum FlowType
{
    /// <summary>
    /// Each member's display text comes from the EntitiesResources key in its attribute, not from
    /// the member name.
    /// </summary>
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Overflows")]
    A1,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "UpStreamOverflows")]
    A2,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Inflow")]
    A3,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Outflow")]
    A4,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "ByPasses")]
    A5,
    /// <summary>
    /// Values are implicit: A1 is 0 up to A5 at 4, and A7 is 5, so the numeric suffix does not give
    /// the numeric value.
    /// </summary>
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "ExternalInflows")]
    A7
}

/// <summary>
/// The contract name is fixed here as well, so it survives a rename of the type.
/// </summary>
[DataContract(Name = "FlowAndVolumesType", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesResources), "FlowAndVolumesType")]
public enum FlowAndVolumesType
{
    /// <summary>
    /// IncomingFlow is 0 and so the default value; OutcomingFlow is 1.
    /// </summary>
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "IncomingFlow")]
    IncomingFlow,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "OutcomingFlow")]
    OutcomingFlow
}
