using System.Collections.Generic;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities;

/// <summary>
/// ConfigurationConditionNotBetween
/// </summary>
[DataContract(Namespace = WellKnownNames.EntitiesXmlNamespace)]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ConfigurationConditionNotBetween))]
public class ConfigurationConditionNotBetween : ConfigurationCondition, IValidatableObject
{
    /// <summary>
    ///     Gets or sets the minimum
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Minimum))]
    public double Minimum { get; set; }

    /// <summary>
    ///     Gets or sets the maximum
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Maximum))]
    public double Maximum { get; set; }

    /// <summary>
    /// MaxValue
    /// </summary>
    public override double MaxValue => Maximum;

    /// <summary>
    /// Validates the condition
    /// </summary>
    /// <returns>
    /// Collection of validation errors
    /// </returns>
    public IEnumerable<ObjectValidationError> Validate()
    {
        // Bounds are excluded from the match. Minimum 2 and Maximum 5 verify 1.9 and 5.1, but not
        // 2 or 5. With inverted bounds, such as 5 and 2, every value would verify.
        if (Maximum < Minimum)
        {
            // At most one error is yielded. An empty sequence means the condition is valid.
            yield            return new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.MaximumMinimumError);
        }
    }

    /// <summary>
    /// IsVerified
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <returns>
    /// Bool
    /// </returns>
    protected override bool IsVerified(double value) => value < Minimum || value > Maximum;
}
