/*
 * A sample validator that rejects a present sample when its own value meets at least one internal
 * threshold and the latest sample of every external series meets that series' condition. A missing
 * sample is rejected whenever the validator is active. When deactivated, it accepts every sample
 * and registers no external inputs. Dependency initialization registers the external series as
 * inputs, which is how their samples reach Validate. A read-only summary renders the rule as text
 * for display.
 */
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace FendaVia.Influx.Entities.Validators
{
    [DataContract(Namespace = InfluxNamespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ExternalSerieWithNumericThresholdValidator))]
    public class ExternalSeriesWithNumericThresholdValidator : ValidatorBase<double>
    {
        #region Fields & properties

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.IsActivated))]
        public bool IsActivated { get; set; }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ExternalScalarTimeSeriesWithConditions))]
        [Required]
        public List<ScalarTimeSeriesWithNumericCondition> ExternalScalarTimeSeriesWithConditions {get; set; } = new List<ScalarTimeSeriesWithNumericCondition>();

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.InternalTimeSeriesThreshold))]
        [Required]
        public List<NumericCondition> InternalTimeSeriesThresholds { get; set; } = new List<NumericCondition>();

        [ConfigurationPersistable]
        public string Identifier { get; set; }

        [DataMember]
        [LocalizableDisplayName(typeof (EntitiesResources), nameof(EntitiesResources.SumUp))]
        public string SumUp
        {
            // The summary is rebuilt from the current conditions on every read.
            get => BuildSumUpString();
            // The empty setter exists because the data contract serializer needs one to read the
            // member back; any value assigned to it is discarded.
            set { }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true when the sample is valid and false when it is invalid.
        /// </summary>
        public override bool Validate(TimeSeriesInputsDataSamples inputs, DataSampleValidation<double> dataSampleValidation, IValidationContext context)
        {
            if (!IsActivated)
            {
                return true;
            }

            // When active, a missing sample is invalid before any condition is evaluated.
            if (dataSampleValidation.DataSample.IsMissing)
            {
                return false;
            }

            // Both checks run before the results are combined, so the external inputs are read
            // even when no internal condition matched.
            var isInternalConditionTrue = IsOneInternalConditionsChecked(dataSampleValidation);

            var isExternalConditionTrue = AreExternalConditionsChecked(inputs);

            // Example: internal threshold "> 100, tolerance 0" and external series A with "< 5,
            // tolerance 0". A sample of 120 with A's latest value at 3 is invalid; the same sample
            // with A at 7 is valid. An empty internal list never rejects a present sample. An
            // empty external list leaves the decision to the internal thresholds alone.
            if (isInternalConditionTrue && isExternalConditionTrue)
            {
                return false;
            }

            return true;
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            // Inputs are registered only while the validator is active, which matches Validate
            // reading them only in that state.
            if (IsActivated)
            {
                foreach (var scalarTimeSeriesWithNumericCondition in ExternalScalarTimeSeriesWithConditions)
                {
                    dependencies.RegisterInputs(scalarTimeSeriesWithNumericCondition.ScalarTimeSeries);
                }
            }

            base.OnInitializeDependencies(entities, dependencies);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// All-of check: it returns false at the first series whose latest sample is absent,
        /// missing or fails its condition. An empty list returns true.
        /// </summary>
        private bool AreExternalConditionsChecked(TimeSeriesInputsDataSamples inputs)
        {
            foreach (var externalScalarTimeSeriesWithCondition in ExternalScalarTimeSeriesWithConditions)
            {
                // Only the last sample of each series in the inputs is considered.
                var dataSampleCondition = inputs.Get(externalScalarTimeSeriesWithCondition.ScalarTimeSeries).LastOrDefault();

                if (dataSampleCondition == null || dataSampleCondition.IsMissing)
                {
                    return false;
                }

                var isConditionChecked = NumericConditionChecker.CheckCondition(externalScalarTimeSeriesWithCondition.TimeSeriesThreshold, dataSampleCondition.Value);

                if (!isConditionChecked)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Any-of check: it returns true at the first matching threshold, and false when the list
        /// is empty.
        /// </summary>
        private bool IsOneInternalConditionsChecked(DataSampleValidation<double> dataSampleValidation)
        {
            foreach (var internalCondition in InternalTimeSeriesThresholds)
            {
                var isConditionChecked= NumericConditionChecker.CheckCondition(internalCondition, dataSampleValidation.DataSample.Value);
                if(isConditionChecked)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With the example thresholds above, the result is the localized prefix followed by "(&gt;
        /// 100 + 0) &amp;&amp; (A &lt; 5 - 0)". Empty lists produce "()". Numbers are formatted in
        /// the current culture.
        /// </summary>
        private string BuildSumUpString()
        {
            var resultStringBuilder = new StringBuilder();

            resultStringBuilder.Append((string)LocalizableString.FromResource(() => EntitiesResources.InvalidityConditionSumUpStart));
            resultStringBuilder.Append("(");
            resultStringBuilder.Append(string.Join(" || ", InternalTimeSeriesThresholds.Select(numericCondition => numericCondition.ToUIString())));
            resultStringBuilder.Append(")");
            resultStringBuilder.Append(" && ");
            resultStringBuilder.Append("(");
            resultStringBuilder.Append(string.Join(" && ", ExternalScalarTimeSeriesWithConditions.Select(serieWithNumericCondition => serieWithNumericCondition.ToUIString())));
            resultStringBuilder.Append(")");

            return resultStringBuilder.ToString();
        }

        #endregion
    }
}
