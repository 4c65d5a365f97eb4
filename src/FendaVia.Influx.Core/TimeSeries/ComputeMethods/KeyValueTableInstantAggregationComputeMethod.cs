/*
 * Computes one double per requested time from a single key value table time series. For each
 * configured key it looks up that key's row and reads column index 1 as a double, dropping keys
 * that have no row or no value. The remaining values are combined with the selected aggregation
 * function. A missing sample is returned when the input has no sample at that time or when no key
 * yields a value. The input series is held through a serialized entity reference, and the
 * InputTimeSeries property reads and writes through it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// A compute method to aggregate multiple values of a key value table.
    /// </summary>
    [DataContract(Namespace = Consts.InfluxNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), "KeyValueTableInstantAggregationComputeMethod")]
    public class KeyValueTableInstantAggregationComputeMethod : InstantComputeMethodBase<double>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="KeyValueTableInstantAggregationComputeMethod"/> class.
        /// </summary>
        public KeyValueTableInstantAggregationComputeMethod()
        {
            // The reference starts empty so that the InputTimeSeries accessors can dereference it
            // before any series is assigned.
            InputTimeSeriesReference = new EntityReference<KeyValueTableTimeSeries>();
            // The key list starts empty; with no keys, Compute always returns a missing sample
            // because no values are collected.
            KeysToAggregate = new Collection<String>();
        }

        /// <summary>
        /// Gets or sets the input key value table time series.
        /// </summary>
        public KeyValueTableTimeSeries InputTimeSeries
        {
            get
            {
                return InputTimeSeriesReference.Instance;
            }
            set
            {
                InputTimeSeriesReference.Instance = value;
            }
        }

        /// <summary>
        /// Get or sets the Key To aggregates
        /// </summary>
        [DataMember(Name = "KeysToAggregate")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "KeysToAggregate")]
        public Collection<String> KeysToAggregate { get; set; }

        /// <summary>
        /// Gets or sets the aggregation function to build the instant time series value.
        /// </summary>
        /// <value>
        /// The instant aggregation function.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "AggregationFunction")]
        public InstantAggregationFunction AggregateType { get; set; }

        #region Reference

        /// <summary>
        /// Persisted under the public name "InputTimeSeries" even though this member is the
        /// reference wrapper and not the series itself.
        /// </summary>
        [DataMember(Name = "InputTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "InputTimeSeries")]
        [Required]
        private EntityReference<KeyValueTableTimeSeries> InputTimeSeriesReference { get; set; }
        
        #endregion

        #region IEntityInitializeDependencies

        /// <inheritdoc/>
        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);

            // Declares the table series as this method's input, which is the series Compute later
            // reads from dataSamples.
            dependencies.RegisterInputs(InputTimeSeries);
        }

        #endregion

        /// <inheritdoc/>
        public override DataSample<double> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
        {
            // Checked first so that Get below is only reached when the input has a sample at this
            // time.
            if (dataSamples.HasMissingValues(time, InputTimeSeries))
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            DataSample<TableField> inputDataSample = dataSamples.Get(InputTimeSeries, time);
            // A key with no row yields null through ?. and is filtered out, so keys A, B and C
            // with no row for B aggregate only A and C. A key listed twice contributes twice,
            // which changes Sum and Avg.
            List<double> values = KeysToAggregate
                .Select(key => inputDataSample.Value.GetRowFromKey(key)?.GetDouble(1))
                .Where(value => value.HasValue)
                .Select(value => value.Value)
                .ToList();
            // Also needed because LINQ Average, Min and Max throw on an empty sequence.
            if (values.Count == 0)
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            // The result's validity is copied from the input table sample.
            return InfluxDataSampleHelper.CreateRaw(time, Aggregate(values), inputDataSample.IsValid);
        }

        private double Aggregate(IEnumerable<Double> values)
        {
            // For the values 2, 4 and 9, Avg gives 5, Sum gives 15, Min gives 2 and Max gives 9.
            switch (AggregateType)
            {
                case InstantAggregationFunction.Avg:
                    return values.Average();
                case InstantAggregationFunction.Sum:
                    return values.Sum();
                case InstantAggregationFunction.Min:
                    return values.Min();
                case InstantAggregationFunction.Max:
                    return values.Max();
                default:
                    // Any other enum value throws here, and the exception leaves Compute instead
                    // of producing a sample.
                    throw new NotSupportedException($"Not supported aggregation type '{AggregateType:g}'.");
            }
        }
    }
}
