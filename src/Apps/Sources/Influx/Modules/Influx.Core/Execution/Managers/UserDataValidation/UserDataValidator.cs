/*
 * Validator attached to a time series that rewrites samples inside its time window according to
 * its rule's action. It can force a sample invalid, force it valid, or force it valid with a
 * replacement value. It returns null when the rule is inactive, when the validator is not Enabled,
 * or when the sample lies outside the window.
 */
namespace FendaVia.Influx.Execution
{
    using System;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;

    [DataContract(Namespace = XmlNamespace.Influx1)]
    public class UserDataValidator<TValue> : UserValidatorBase<TValue>
    {
        public UserDataValidator(DateTime startTime, DateTime endTime, UserDataValidationRule rule, TValue replaceValue)
            : base(startTime, endTime)
        {
            this.Rule = rule;
            this.ReplaceValue = replaceValue;
        }

        public UserDataValidationRule Rule { get; private set; }

        public TValue ReplaceValue { get; private set; }

        protected override DataSample<TValue> OnValidate(DataSample<TValue> dataSample)
        {
            // Both the rule's live activity and the validator's state are checked, so either
            // cancellation through the manager or the rule's expiry stops rewriting.
            if (!this.Rule.IsActive || this.State != UserValidatorState.Enabled)
            {
                return null;
            }

            // Both bounds are inclusive: with a window of 08:00 to 10:00, a sample at exactly
            // 10:00 is also rewritten.
            if (dataSample.Time >= this.StartTime && dataSample.Time <= this.EndTime)
            {
                // Builds a copy of the sample with its update time set to now; the switch below
                // changes its flags.
                DataSampleBuilder<TValue> builder = new DataSampleBuilder<TValue>(dataSample).WithUpdatedTime(DateTime.UtcNow);

                switch (this.Rule.Action)
                {
                    case UserDataValidationRuleType.ForceInvalid:
                        builder.IsValid = false;
                        break;

                    case UserDataValidationRuleType.ForceValid:
                        builder.IsValid = true;
                        break;

                    case UserDataValidationRuleType.ForceValidWithReplaceValue:
                        builder.IsValid = true;
                        builder.Value = this.ReplaceValue;
                        break;

                    default:
                        // An action value outside the three handled cases throws instead of
                        // passing the sample through.
                        throw new NotSupportedException(this.Rule.Action.ToString());
                }

                return builder;
            }

            return null;
        }
    }
}
