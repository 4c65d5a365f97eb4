using System;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Represents a daily time window, given by a start and an end time of day.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "ComputationWindow")]
    public class ComputationWindow : IContextualValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComputationWindow" /> class.
        /// </summary>
        public ComputationWindow()
        {
            // The default window runs from 04:00 to 06:00. Owners such as the steady flow model
            // replace it with their own bounds.
            this.StartTime = TimeSpan.FromHours(4);
            this.EndTime = TimeSpan.FromHours(6);
        }

        /// <summary>
        /// Gets or sets the start time of day of the window.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "StartTime")]
        public TimeSpan StartTime { get; set; }

        /// <summary>
        /// Gets or sets the end time of day of the window.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "EndTime")]
        public TimeSpan EndTime { get; set; }

        /// <inheritdoc />
        public void Validate(IObjectValidationContext context)
        {
            // The context is checked first because every error below is reported through it.
            ValidationHelper.IsNotNull(context, null);

            // A time of day must stay below 24 hours, so 23:59:59 passes and 1.00:00:00 fails.
            // Start and end are checked separately, so one call can report both errors.
            if (this.StartTime >= TimeSpan.FromHours(24))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, string.Format(EntitiesResources.InvalidComputationWindowTimeSpanValue, EntitiesResources.StartTime)));
            }

            if (this.EndTime >= TimeSpan.FromHours(24))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, string.Format(EntitiesResources.InvalidComputationWindowTimeSpanValue, EntitiesResources.EndTime)));
            }
        }
    }
}
