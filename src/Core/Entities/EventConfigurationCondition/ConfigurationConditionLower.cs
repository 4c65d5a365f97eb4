using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities;


/// <summary>
/// ConfigurationConditionLower
/// </summary>
[DataContract(Namespace = WellKnownNames.EntitiesXmlNamespace)]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ConfigurationConditionLower))]
public class ConfigurationConditionLower : ConfigurationCondition
{
    /// <summary>
    ///     Gets or sets the threshold
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Threshold))]
    public double Threshold { get; set; }

    /// <summary>
    ///     MaxValue
    /// </summary>
    public override double MaxValue => Threshold;

    /// <summary>
    /// IsVerified
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <returns>
    /// Bool
    /// </returns>
    protected override bool IsVerified(double value) => value < Threshold;
}
