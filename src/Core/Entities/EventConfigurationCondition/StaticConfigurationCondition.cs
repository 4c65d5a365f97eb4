using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities;

/// <summary>
/// StaticConfigurationCondition
/// </summary>
[DataContract(Namespace = WellKnownNames.EntitiesXmlNamespace)]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.StaticConfigurationCondition))]
public abstract class StaticConfigurationCondition : ThresholdConfigurationCondition
{
    /// <summary>
    ///     MaxValue
    /// </summary>
    public abstract double MaxValue { get; }
}
