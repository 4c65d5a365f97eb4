using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities;

/// <summary>
/// ConfigurationConditionNotEquals
/// </summary>
[DataContract(Namespace = WellKnownNames.EntitiesXmlNamespace)]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ConfigurationConditionNotEquals))]
public class ConfigurationConditionNotEquals : ConfigurationCondition
{
    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>
    /// The value.
    /// </value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Value))]
    public double Value { get; set; }

    /// <summary>
    /// MaxValue
    /// </summary>
    public override double MaxValue => Value;

    /// <summary>
    /// IsVerified
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <returns>
    /// Bool
    /// </returns>
    protected override bool IsVerified(double value) => !(value == Value);
}
