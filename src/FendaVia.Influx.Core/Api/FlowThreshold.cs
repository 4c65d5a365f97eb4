/*
 * Defines a serializable, persisted threshold configuration made up of a name, a level, a list of
 * conditions and a flag for showing the name as an annotation. Validate reports an error through
 * the supplied context, without throwing, when the threshold has no conditions.
 */
namespace FendaVia.Influx.Entities;

#region

using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Core;

#endregion

[DataContract(Namespace = "http://schemas.example/influx/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesResources), "FlowThreshold")]
public class FlowThreshold : IThresholdConfiguration, IContextualValidatableObject
{
    #region Constructors

    public FlowThreshold()
    {
        // Starts with an empty collection so callers can add conditions without a null check, but
        // the instance still fails Validate until at least one condition is added.
        this.Conditions = new Collection<ThresholdConfigurationCondition>();
    }
    #endregion

    #region Public Properties

    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(EntitiesResources), "Name")]
    public string Name { get; set; }

    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(EntitiesResources), "Level")]
    public ThresholdLevel Level { get; set; }

    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(EntitiesResources), "Conditions")]
    public Collection<ThresholdConfigurationCondition> Conditions { get; set; }

    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(EntitiesResources), "DisplayNameAsAnnotation")]
    public bool DisplayNameAsAnnotation { get; set; }

    /// <summary>
    /// Computed on each read and not marked DataMember, so it is not serialized. With the flag
    /// false and Name "High" it returns an empty string; with the flag true it returns "High".
    /// </summary>
    public string Annotation => this.DisplayNameAsAnnotation ? this.Name : string.Empty;

    #endregion

    #region Public methods

    public virtual void Validate(IObjectValidationContext context)
    {
        // Null is checked as well as empty because the setter accepts null, and data contract
        // deserialization skips the constructor.
        if (this.Conditions == null || this.Conditions.Count == 0)
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.General, EntitiesResources.ErrorThresholdNoCondition));
        }
    }
    #endregion
}
