using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    ///  Volume threshold configuration with a level and conditions
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "VolumeThreshold")]
    public class VolumeThreshold : InfluxSettingItem, IThresholdConfiguration
    {
        public VolumeThreshold()
        {
            // A new threshold starts with an empty list, so Validate reports an error until a
            // condition is added.
            Conditions = new Collection<ThresholdConfigurationCondition>();
        }

        /// <summary>
        /// Threshold level
        /// </summary>
        [ConfigurationPersistable, DataMember, LocalizableDisplayName(typeof(EntitiesResources), "Level")]
        public ThresholdLevel Level { get; set; }

        /// <summary>
        /// Conditions of the threshold
        /// </summary>
        [ConfigurationPersistable, DataMember, LocalizableDisplayName(typeof(EntitiesResources), "Conditions")]
        public Collection<ThresholdConfigurationCondition> Conditions { get; set; }

        /// <summary>
        /// Display name as annotation
        /// </summary>
        [ConfigurationPersistable, DataMember, LocalizableDisplayName(typeof(EntitiesResources), "DisplayNameAsAnnotation")]
        public bool DisplayNameAsAnnotation { get; set; }

        /// <summary>
        /// Name of the threshold which is to be shown like annotation
        /// </summary>
        public string Annotation
        {
            get
            {
                // When the name is not shown, this returns an empty string rather than null, so
                // callers can use it directly.
                return DisplayNameAsAnnotation ? Name : string.Empty;
            }
        }

        /// <summary>
        /// Check if possess at least one condition
        /// </summary>        
        public virtual void Validate(IObjectValidationContext context)
        {
            // A null list, possible after deserialization or reassignment, is reported the same
            // way as an empty one.
            if (Conditions == null || Conditions.Count == 0)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.ErrorThresholdNoCondition));
            }
        }
    }
}
