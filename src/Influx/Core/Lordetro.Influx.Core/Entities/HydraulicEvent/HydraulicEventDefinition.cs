using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Entities.HydraulicEvent
{
    /// <summary>
    /// The contract name is fixed, so renaming the class or a subclass leaves the serialized name
    /// unchanged.
    /// </summary>
    [DataContract(Namespace = InfluxDataContext.ConfigurationDataContractVersion1_0_0, Name = "HydraulicEventDefinition")]
    [ExcludeFromCodeCoverage]
    public abstract class HydraulicEventDefinition : HydraulicEventDefinitionBase
    {
        /// <summary>
        /// Gets or sets an alarm identifier in the result object of <see cref="GetFormattedValues"/>
        /// </summary>
        [ConfigurationPersistable]
        public virtual string SingleValueIdentifier { get; set; }

        /// <summary>
        /// Unlike the properties below, it has no DataMember, so data contract serialization skips
        /// it.
        /// </summary>
        [ConfigurationPersistable]
        public string SingleValueName { get; set; }

        /// <summary>
        /// Gets or sets the conditions on which the alarms are active.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Conditions))]
        [Required]
        public Collection<ConfigurationCondition> Conditions { get; set; } = new Collection<ConfigurationCondition>();

        /// <summary>
        /// Gets or sets the aggregation method to compute values when performing aggregation on a tank
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.AggregationMethod))]
        [Required]
        public AggregationFunction AggregationMethod { get; set; }

        /// <summary>
        /// Gets or sets the duration during which the requirement conditions shall persist until an alarm is declared.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.DetectionDuration))]
        [PositiveValue(true)]
        [Required]
        public TimeSpan DetectionDuration { get; set; } = TimeSpan.FromHours(1);

        /// <summary>
        /// Gets or sets the duration during which the non requirement conditions shall persist until an alarm is released.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ClosingDuration))]
        [PositiveValue(true)]
        [Required]
        public TimeSpan ClosingDuration { get; set; } = TimeSpan.FromHours(1);

        public abstract HydraulicEventTriggerAndReferenceTimeSeries GetAreaSourceAndReferenceTimeSeries(IHierarchyService hierarchyService, Guid areaId);
        public abstract ScalarTimeSeries GetReferenceTimeSeries(Guid areaId);
        /// <summary>
        /// No values gives one entry, keyed by SingleValueIdentifier, with a null value. Exactly
        /// one value is formatted. Any other count throws. SingleValueIdentifier must not be null,
        /// because a null dictionary key throws.
        /// </summary>
        public override IDictionary<string, ClientFormattedDoubleValue> GetFormattedValues(IList<HydraulicEventValue> values, bool formatForOffline = false)
        {
            ValidationHelper.IsNotNull(values, nameof(values));
            ValidationHelper.AllItemsAreNotNull(values, nameof(values));

            if (values.Count == 0)
            {
                return new Dictionary<string, ClientFormattedDoubleValue>
                {
                    // Add a value with a default identifier if values is empty: this means that :
                    // - Alarm has completed/exited its detection/closing time
                    // - No value identifier has been set in values
                    {
                        SingleValueIdentifier, null
                    }
                };
            }

            if (values.Count != 1)
            {
                throw new InvalidOperationException("Only one reference value is expected.");
            }

            // The sample is stamped with the current UTC time, truncated to the millisecond, not
            // with a time carried by the value.
            DataSample<double> dataSample = DateTime.UtcNow.TruncateMillisecond().CreateRaw(values.First().ReferenceValue);
            FormattedDataSample<double> formattedDataSample = GetFormattedDataSample(dataSample, formatForOffline);

            return new Dictionary<string, ClientFormattedDoubleValue>
            {
                {
                    SingleValueIdentifier, new ClientFormattedDoubleValue(formattedDataSample)
                }
            };
        }

        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            // None is rejected, so a valid definition always names a real aggregation.
            if (AggregationMethod == AggregationFunction.None)
            {
                context.AddError(EntitiesResources.AggregationMethodMustBeSpecified);
            }

            // A null collection gives null here, not false, so only an empty collection adds this
            // error.
            if (this.Conditions?.Any() == false)
            {
                context.AddError(EntitiesResources.AtLeastOneConditionMustBeSpecified);
            }
        }

        /// <summary>
        /// The value carries this definition's Id and SingleValueIdentifier, the key that
        /// GetFormattedValues and GetValueDefinitions use.
        /// </summary>
        public HydraulicEventValue BuildValueWithIdentifier(double referenceValue)
        {
            return new HydraulicEventValue(Id, referenceValue, SingleValueIdentifier);
        }

        /// <summary>
        /// One definition under the same key as GetFormattedValues. A null SingleValueIdentifier
        /// throws here as well.
        /// </summary>
        public override IDictionary<string, string> GetValueDefinitions()
        {
            return new Dictionary<string, string>
            {
                {
                    SingleValueIdentifier, this.SingleValueName
                }
            };
        }
    }
}
