/*
 * Gives remotely controllable equipment an out-of-order series and an availability series.
 * Availability is computed at each instant from the out-of-order series and the fault series
 * inherited from Equipment. The public series properties forward to protected references, and
 * those references are what gets serialized and persisted. The constructor installs
 * CalculateAvailability as a coded compute method, so availability is derived from the two inputs
 * rather than read from a source.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Classe de base des équipements pilotables et supervisables à distance.
    /// </summary>
    [DataContract(Name = "ActiveEquipment", Namespace = Namespaces.Influx)]
    public abstract class ActiveEquipment : Equipment
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected ActiveEquipment()
        {
            // Both references are created before any property can forward to them.
            OutOfOrderTimeSeriesReference = new ScalarTimeSeriesReference(true);
            AvailabilityTimeSeriesReference = new ScalarTimeSeriesReference(true);
            // Must follow the line above: the setter writes through
            // AvailabilityTimeSeriesReference and would fail if it were still null.
            AvailabilityTimeSeries = new ScalarTimeSeries(new CodedInstantComputeMethod<double>(CalculateAvailability));             
        }

        /// <summary>
        /// Out of order time series
        /// </summary>
        public ScalarTimeSeries OutOfOrderTimeSeries
        {
            get { return OutOfOrderTimeSeriesReference.Instance; }
            set { OutOfOrderTimeSeriesReference.Instance = value; }
        }

        /// <summary>
        /// Get/set availability series of this equipment
        /// </summary>
        public ScalarTimeSeries AvailabilityTimeSeries
        {
            get { return AvailabilityTimeSeriesReference.Instance; }
            set { AvailabilityTimeSeriesReference.Instance = value; }
        }

        /// <summary>
        /// Out of order time series
        /// </summary>
        [DataMember(Name = "OutOfOrderTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "OutOfOrderTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Boolean)]
        protected ScalarTimeSeriesReference OutOfOrderTimeSeriesReference { get; set; }

        /// <summary>
        /// Availability computation
        /// </summary>
        [DataMember(Name = "AvailabilityTimeSeries")]
        [RequiredEntityReference]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "AvailabilityTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Boolean)]
        protected ScalarTimeSeriesReference AvailabilityTimeSeriesReference { get; set; }

        /// <summary>
        /// Availability
        /// </summary>
        private DataSample<double> CalculateAvailability(
            TimeSeriesInputsDataSamples dataSamples, 
            DateTime time, 
            IInstantComputeContext context)
        {
            DataSample<double> outOfOrder = 
                dataSamples.GetNonMissingOrNull(OutOfOrderTimeSeries, time);

            DataSample<double> fault =
                dataSamples.GetNonMissingOrNull(FaultTimeSeries, time);

            // Missing only when neither input has a usable sample; one present input is enough to
            // decide.
            if (outOfOrder == null && fault == null)
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            // Only exactly 1 means out of order; 0 or any other value counts as in service.
            var isOutOfOrder = outOfOrder != null && outOfOrder.Value == 1d;

            // Examples: fault 1 and out-of-order null gives 0; fault 0 and out-of-order 0 gives 1;
            // fault null and out-of-order 1 gives 0.
            var isAvailable = !(fault != null && fault.Value == 1d) && !isOutOfOrder;

            var quality = ComputeMethodHelper.ComputeDefaultDataSampleQualityMethod(new[] { outOfOrder, fault });

            // Valid when at least one present input is valid, even if the other is invalid.
            var validity = 
                (fault != null && fault.IsValid) || 
                (outOfOrder != null && outOfOrder.IsValid);

            return InfluxDataSampleHelper.CreateRaw<double>(time, isAvailable ? 1 : 0, validity, quality);
        }
    }
}
