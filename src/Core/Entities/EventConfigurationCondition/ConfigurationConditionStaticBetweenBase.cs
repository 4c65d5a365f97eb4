using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities;

/// <summary>
/// ConfigurationConditionStaticBetweenBase
/// </summary>
[DataContract(Namespace = WellKnownNames.EntitiesXmlNamespace)]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ConfigurationConditionStaticBetweenBase))]
public abstract class ConfigurationConditionStaticBetweenBase : StaticConfigurationCondition, IContextualValidatableObject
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
    /// Validates the specified context.
    /// </summary>
    /// <param name="context">
    /// The context.
    /// </param>
    public void Validate(IObjectValidationContext context)
    {
        // This one check serves both the static between and static not-between conditions. Equal
        // bounds pass.
        if (Maximum < Minimum)
        {
            // Unlike the non-static variants, the error is reported through the validation context
            // instead of being returned.
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.MaximumMinimumError));
        }
    }
}
