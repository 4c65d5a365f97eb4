using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities;

/// <summary>
///     Condition on a calculation
/// </summary>
[DataContract(Name = "EventConfigurationCondition", Namespace = WellKnownNames.EntitiesXmlNamespace)]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ConfigurationCondition))]
public abstract class ConfigurationCondition
{
    /// <summary>
    ///     Maximum value to have the configuration condition true
    /// </summary>
    public abstract double MaxValue { get; }

    /// <summary>
    ///     Return true if the condition is verified (for the given value). If not, return false
    /// </summary>
    /// <returns>
    /// Bool
    /// </returns>
    public bool IsConditionVerified(double value) => IsVerified(value);

    /// <summary>
    ///     Compute if the condition is verified for the given value
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <returns>
    /// bool
    /// </returns>
    protected abstract bool IsVerified(double value);
}
