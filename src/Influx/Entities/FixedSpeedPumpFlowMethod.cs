using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Represents a compute method that is used to calculate the flow of a fixed-speed pump
    /// using the input from a scalar time series representing the rotation speed of the pump.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.FixedSpeedPumpFlowMethod))]
    public class FixedSpeedPumpFlowMethod : InstantComputeMethodBase<double>
    {
        /// <summary>
        /// Creates empty reference holders so that the Pump and InputTimeSeries properties have an
        /// object to read and write through before anything is assigned.
        /// </summary>
        public FixedSpeedPumpFlowMethod()
        {
            PumpReference = new EntityReference<FixedSpeedPump>();
            InputTimeSeriesReference = new ScalarTimeSeriesReference();
        }

        [DataMember(Name = nameof(InputTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.InputTimeSeries))]
        private ScalarTimeSeriesReference InputTimeSeriesReference { get; set; }

        /// <summary>
        /// Gets or sets the input time series that represents the pump's rotation speed.
        /// </summary>
        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries InputTimeSeries { get => InputTimeSeriesReference.Instance; set => InputTimeSeriesReference.Instance = value; }

        [DataMember(Name = nameof(Pump))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Pump))]
        private EntityReference<FixedSpeedPump> PumpReference { get; set; }

        /// <summary>
        /// Gets or sets the fixed-speed pump which's flow is calculated by this method.
        /// </summary>
        public FixedSpeedPump Pump { get => PumpReference.Instance; set => PumpReference.Instance = value; }

        public override DataSample<double> Compute(
            TimeSeriesInputsDataSamples inputDataSamples, System.DateTime time, IInstantComputeContext computeContext)
        {
            // A missing speed sample gives a missing flow sample instead of a value computed from
            // a missing input.
            if (inputDataSamples.HasMissingValues(time, InputTimeSeries))
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            var rotationSpeedDataSample = inputDataSamples.Get<double>(InputTimeSeries, time);

            // Flow is nominal flow scaled by the speed value. For example, a nominal flow of 120
            // at a speed value of 0.5 gives 60. No range check is made, so a negative speed gives
            // a negative flow.
            var outputValue = PumpReference.Instance.NominalFlow * rotationSpeedDataSample.Value;

            // Validity and quality come unchanged from the speed sample.
            var dataSample = InfluxDataSampleHelper.CreateRaw(
                time, outputValue, rotationSpeedDataSample.IsValid, rotationSpeedDataSample.Quality);
            return dataSample;
        }

        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);

            // Compute dereferences both references without its own null checks, so both must be
            // set.
            context.CheckEntityReferenceIsNotNull(this, PumpReference, InputTimeSeriesReference);
        }

        protected override void OnInitializeDependencies(
            IReadOnlyCollection<EntityBase> entities, Em2s.TimeSeries.ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);

            // Only the speed series is registered as an input. The pump's nominal flow is not a
            // time series.
            dependencies.RegisterInputs(InputTimeSeries);
        }
    }
}
