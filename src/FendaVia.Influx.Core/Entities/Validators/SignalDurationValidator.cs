/*
 * A validator configured with a minimum and/or maximum signal duration and a value. Its per-sample
 * check accepts every sample. Its object-level validation requires at least one duration to be set
 * and a set maximum not to be below the minimum. A duration counts as set only when it is strictly
 * positive.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities.Validators
{
    [DataContract(Namespace = InfluxNamespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.SignalDurationValidator))]
    public class SignalDurationValidator : ValidatorBase<double>
    {
        #region Fields & properties

        /// <summary>
        /// The explicit data member names keep the serialized names fixed even if the properties
        /// are renamed.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = "MinimumDuration")]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.SignalDurationValidatorMinimumDuration))]
        public TimeSpan MinimumDuration { get; set; }

        [ConfigurationPersistable]
        [DataMember(Name = "MaximumDuration")]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.SignalDurationValidatorMaximumDuration))]
        public TimeSpan MaximumDuration { get; set; }

        [ConfigurationPersistable]
        [DataMember(Name = "Value")]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.SignalDurationValidatorValue))]
        public double Value { get; set; } = 1.0;

        /// <summary>
        /// A zero or negative duration counts as unset.
        /// </summary>
        public bool HasMinimumDuration => MinimumDuration > TimeSpan.Zero;

        public bool HasMaximumDuration => MaximumDuration > TimeSpan.Zero;
        #endregion

        #region Methods

        /// <summary>
        /// The per-sample check never rejects, so this type's only rules apply to its
        /// configuration.
        /// </summary>
        public override bool Validate(TimeSeriesInputsDataSamples inputs, DataSampleValidation<double> dataSampleValidation, IValidationContext context)
        {
            return true;
        }

        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);

            // When both durations are zero, only this error is added, because the next check also
            // requires a set maximum.
            if(!HasMinimumDuration && !HasMaximumDuration)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.ConsistencyProblem, EntitiesResources.SignalDurationValidatorMustHaveMinOrMaxDuration));
            }

            // A minimum of 10 minutes with a maximum of 5 minutes adds this error. A maximum of
            // zero means no maximum, so any minimum passes this check.
            if (HasMaximumDuration && MaximumDuration < MinimumDuration)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.ConsistencyProblem, EntitiesResources.MaxDurationShouldBeHigherThanMinDuration));
            }
        }
        #endregion
    }
}
