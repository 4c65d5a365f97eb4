using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    ///  Represents a threshold with a name, a level and conditions.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "Threshold")]
    public class Threshold : IContextualValidatableObject
    {
        /// <summary>
        /// Conditions starts empty, so a new threshold fails Validate until a condition is added.
        /// </summary>
        public Threshold()
        {
            Conditions = new Collection<ConfigurationCondition>();
        }

        /// <summary>
        /// Name of the threshold
        /// </summary>
        [ConfigurationPersistable, DataMember, LocalizableDisplayName(typeof(EntitiesResources), "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Level of the threshold
        /// </summary>
        [ConfigurationPersistable, DataMember, LocalizableDisplayName(typeof(EntitiesResources), "Level")]
        public ThresholdLevel Level { get; set; }

        /// <summary>
        /// Conditions collection of the threshold
        /// </summary>
        [ConfigurationPersistable, DataMember, LocalizableDisplayName(typeof(EntitiesResources), "Conditions")]
        public Collection<ConfigurationCondition> Conditions { get; set; }

        /// <summary>
        /// Display name as annotation
        /// </summary>
        [ConfigurationPersistable, DataMember, LocalizableDisplayName(typeof(EntitiesResources), "DisplayNameAsAnnotation")]
        public bool DisplayNameAsAnnotation { get; set; }

        /// <summary>
        /// Name of the threshold if DisplayNameAsAnnotation is true
        /// </summary>
        public string Annotation
        {
            get
            {
                // When the flag is off this gives an empty string, never null, whatever Name
                // holds.
                return DisplayNameAsAnnotation ? Name : string.Empty;
            }
        }

        /// <summary>
        /// Check: the collection must hold at least one condition
        /// </summary>
        public virtual void Validate(IObjectValidationContext context)
        {
            // A null collection and an empty one are both reported, with the same Error-type
            // message.
            if (Conditions == null || Conditions.Count == 0)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.ErrorThresholdNoCondition));
            }
        }
    }
}
