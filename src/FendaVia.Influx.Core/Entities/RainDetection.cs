/*
 * Holds rain detection settings: a dry period, which is required and must be positive, and a main
 * and an adjustment threshold. Validate checks that the main criteria are not weaker than the
 * adjustment criteria and raises warnings only.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RainClassification))]
    public class RainDetection : IContextualValidatableObject
    {
        [DataMember]
        [Required]
        [PositiveTimeSpan]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.DryPeriod))]
        public TimeSpan DryPeriod { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.MainCriteria))]
        public RainThreshold MainCriteria { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.AdjustmentCriteria))]
        public RainThreshold AdjustmentCriteria { get; set; }

        public void Validate(IObjectValidationContext context)
        {
            // The comparison is skipped unless both thresholds are set, so a single criterion is
            // never flagged.
            if (MainCriteria != null && AdjustmentCriteria != null)
            {
                // Each comparison that fails adds its own warning, so both checks failing produces
                // two identical warnings. Equal values pass.
                if (MainCriteria.Threshold < AdjustmentCriteria.Threshold)
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Warning, EntitiesResources.RainThresholdMismatch));
                }

                if (MainCriteria.Duration < AdjustmentCriteria.Duration)
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Warning, EntitiesResources.RainThresholdMismatch));
                }
            }
        }
    }
}
