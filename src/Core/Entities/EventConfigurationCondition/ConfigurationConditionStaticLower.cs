using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities;

/// <summary>
/// ConfigurationConditionStaticLower
/// </summary>
[DataContract(Namespace = WellKnownNames.EntitiesXmlNamespace)]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ConfigurationConditionStaticLower))]
public class ConfigurationConditionStaticLower : StaticConfigurationCondition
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
}
