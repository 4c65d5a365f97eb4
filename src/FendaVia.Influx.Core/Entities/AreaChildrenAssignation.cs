/*
 * Ways an area's children can be assigned, each a data-contract member with a display name taken
 * from EntitiesResources.
 */
using FendaVia.Em2s;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities;

/// <summary>
/// Marked [Flags], with explicit values 0, 1 and 2.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesResources), "AreaChildrenAssignation")]
[Flags]
public enum AreaChildrenAssignation
{
    /// <summary>
    /// AutomaticAssignation is 0, so it is the default value of the type and the value of any field
    /// that was never set.
    /// </summary>
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "AutomaticAssignation")]
    AutomaticAssignation = 0,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "AutomaticAndManualAssignation")]
    AutomaticAndManualAssignation = 1,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "ManualAssignation")]
    ManualAssignation = 2
}
