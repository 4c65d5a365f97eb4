/*
 * Opening direction choices, with display names taken from EntitiesResources.
 */
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities;

/// <summary>
/// The contract name is OpeningDirection while the CLR type is OpeningDirectionEnum, so serialized
/// data carries the contract name.
/// </summary>
[DataContract(Name = "OpeningDirection", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[FendaVia.Em2s.LocalizableDisplayName(typeof(EntitiesResources), "OpeningDirection")]
public enum OpeningDirectionEnum
{
    /// <summary>
    /// Upwards is 0 and so the default value, followed by Downwards at 1 and LateralGate at 2.
    /// </summary>
    [EnumMember]
    [FendaVia.Em2s.LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Upwards")]
    Upwards,
    [EnumMember]
    [FendaVia.Em2s.LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Downwards")]
    Downwards,
    [EnumMember]
    [FendaVia.Em2s.LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "LateralGate")]
    LateralGate
}
