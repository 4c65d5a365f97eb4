/*
 * Picks the forecast horizon from a condition time series. GetForecast reads the valid sample at
 * the given time and looks up the entry whose ConditionValue equals it. With no series, no usable
 * sample or no match, it falls back to DefaultForecast. Validate reports condition values that
 * appear more than once, since such a value would make the lookup throw.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System.ComponentModel.DataAnnotations;

namespace FendaVia.Influx.Entities.Models
{
    /// <summary>
    /// Value % <see cref="ForecastHorizon"/> using a <see cref="ScalarTimeSeries"/> condition
    /// </summary>
    [DataContract(Namespace = Consts.ModelNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModelDynamicForecastHorizon))]
    public class ModelDynamicForecastHorizon : ModelForecastHorizonBase, IContextualValidatableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelDynamicForecastHorizon"/> class
        /// </summary>
        public ModelDynamicForecastHorizon()
        {
            // Creating the reference here lets ConditionTimeSeries read and write through it
            // without a null check; only the reference is a data member.
            this.ConditionTimeSeriesReference = new ScalarTimeSeriesReference();
            this.ConditionsValues = new Collection<ModelDynamicForecastHorizonInput>();
        }

        /// <summary>
        /// Gets or sets the getter
        /// </summary>
        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries? ConditionTimeSeries
        {
            get { return this.ConditionTimeSeriesReference.Instance; }
            set { this.ConditionTimeSeriesReference.Instance = value; }
        }

        /// <summary>
        /// Gets or sets the default forecast when the value does not belong to <see cref="ConditionsValues"/>
        /// </summary>
        [DataMember(Name = "DefaultForecast")]
        [ConfigurationPersistable]
        [PositiveValue(true)]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.DefaultForecast))]
        public TimeSpan DefaultForecast { get; set; }

        /// <summary>
        /// Gets or sets the values raw
        /// </summary>
        [DataMember(Name = "ConditionsValues")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ConditionTimeSeries))]
        public Collection<ModelDynamicForecastHorizonInput> ConditionsValues { get; set; }

        /// <summary>
        /// Gets or sets the date time series configuration
        /// </summary>
        [DataMember(Name = "ConditionTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ConditionTimeSeries))]
        [Required]
        private ScalarTimeSeriesReference ConditionTimeSeriesReference { get; set; }

        /// <inheritdoc />
        public override TimeSpan GetForecast(DateTime? time)
        {
            // A time is required even though the parameter is nullable.
            ValidationHelper.IsNotNull(time);

            if (this.ConditionTimeSeries == null)
            {
                return this.DefaultForecast;
            }

            // Only a valid sample counts; a null or missing sample leads to DefaultForecast below.
            var conditionSample = this.ConditionTimeSeries.GetValidDataSample(time.Value);

            if (conditionSample is not null && conditionSample.IsNotMissing())
            {
                // The match uses exact double equality. Example: a sample value of 2.0 with an
                // entry {2, 1.5} gives 1 h 30 min. Two entries with the same value make
                // SingleOrDefault throw, and a null list gives the default.
                var forecast = this.ConditionsValues?.SingleOrDefault(c => c.ConditionValue == conditionSample.Value);

                if (forecast is null)
                {
                    return this.DefaultForecast;
                }

                return TimeSpan.FromHours(forecast.ForecastInHours);
            }

            return this.DefaultForecast;
        }

        /// <summary>
        /// Validates the data for unique values
        /// </summary>
        public void Validate(IObjectValidationContext context)
        {
            if (this.ConditionsValues!.Any())
            {
                // Grouping uses exact values. Example: inputs 1, 1, 2 give one error, for 1; each
                // duplicated value adds one error, whatever its count.
                var duplicateEntries = this.ConditionsValues!.GroupBy(i => i.ConditionValue)
                                                              .Where(g => g.Count() > 1);

                foreach (var duplicateEntry in duplicateEntries)
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, string.Format(EntitiesResources.DuplicateForecastHorizonInputValue, duplicateEntry.Key)));
                }
            }
        }
    }
}
