/*
 * Computes a pumping station's instantaneous flow by adding up the flow time series of its pumps.
 * OnInitializeDependencies finds the pumps under the station, caches them in name order and
 * registers their flows as inputs. It enables the computed series only when at least one pump
 * exists and every pump has a flow series. Compute reads that cache, so it depends on
 * initialization having run first. Validate reports a missing station as an error, and missing
 * pumps or pump flows as warnings.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Core;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Represents a <see cref="PumpingStation"/> time series flow method (m3/s).
    /// </summary>
    [global::System.Runtime.Serialization.DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [global::FendaVia.Em2s.LocalizableDisplayName(typeof(EntitiesResources), "PumpingStationFlowMethod")]
    public class PumpingStationFlowMethod : InstantComputeMethodBase<double>
    {
        /// <summary>
        /// Holds the pumps cached by OnInitializeDependencies. It stays null until that method runs
        /// with a station set.
        /// </summary>
        private System.Collections.Generic.List<Pump> pumps;

        public PumpingStationFlowMethod()
        {
            // The PumpingStation property reads and writes through this reference, so it must
            // exist before the property is used.
            PumpingStationReference = new EntityReference<PumpingStation>();
        }

        /// <summary>
        /// Gets or sets the <see cref="PumpingStation"/> object of which the time series method computes the flow.
        /// </summary>
        public PumpingStation PumpingStation
        {
            get
            {
                return PumpingStationReference.Instance;
            }
            set
            {
                PumpingStationReference.Instance = value;
            }
        }

        /// <summary>
        /// The station is serialized and persisted through this private reference under the name
        /// PumpingStation. The public property is only a view over it.
        /// </summary>
        [global::System.Runtime.Serialization.DataMember(Name = $"{nameof(PumpingStation)}")]
        [ConfigurationPersistable]
        [global::FendaVia.Em2s.LocalizableDisplayName(typeof(EntitiesResources), "PumpingStation")]
        private EntityReference<PumpingStation> PumpingStationReference { get; set; }

        public override void Validate(IConfigurationVersionObjectValidationContext context)
        {
            base.Validate(context);

            // Without a station no pumps can be looked up, so validation stops after the
            // required-property error.
            if (PumpingStation == null)
            {
                context.AddRequiredPropertyError(() => PumpingStation);

                return;
            }

            var pumps = context.EntityStore.FindDescendant<Pump>(PumpingStation).ToList();

            // This is only a warning, so the configuration still validates, but
            // OnInitializeDependencies will leave the series disabled.
            if (pumps.Count == 0)
            {
                context.AddWarning(EntitiesResources.PumpingStationPumpIsRequired);

                return;
            }

            // Each pump without a flow series gets its own warning, and any one of them keeps the
            // computed series disabled.
            foreach (var pump in pumps)
            {
                if (pump.FlowTimeSeries == null)
                {
                    context.AddWarning(EntitiesResources.PumpingStationFlowIsRequiredForThePump0.FormatCurrentUICulture(pump.Name));
                }
            }
        }

        public override DataSample<double> Compute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IInstantComputeContext computeContext)
        {
            // Reads one sample per cached pump at the requested time, in pump name order.
            var pumpsFlows = pumps.Select(p => inputDataSamples.Get(p.FlowTimeSeries, time)).ToList();
            var notNllFlows = pumpsFlows.Where(v => v.IsNotMissing()).ToList();

            // When every pump sample is missing, the station flow is missing too rather than zero.
            if (notNllFlows.Count == 0)
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            var sum = notNllFlows.Sum(d => d.Value);
            // Quality is marked estimated when some pump samples were missing. For example, with
            // three pumps where only 1.5 and 0.5 are present, the sum is 2.0 and it is flagged
            // estimated.
            var quality = notNllFlows.ComputeDefaultDataSampleQualityMethod().WithEstimated(pumpsFlows.Count != notNllFlows.Count);
            var validity = notNllFlows.GetMergedValidity();

            return InfluxDataSampleHelper.CreateRaw<double>(time, sum, validity, quality);
        }

        protected override void OnInitializeDependencies(System.Collections.Generic.IReadOnlyCollection<EntityBase> entities, FendaVia.Em2s.TimeSeries.ITimeSeriesObjectDependencies dependencies)
        {
            // The series starts disabled and is enabled only after every check below passes.
            TimeSeries.IsDisabled = true;

            if (PumpingStation != null)
            {
                pumps = entities.FindDescendant<Pump>(PumpingStation).OrderBy(p => p.Name).ToList();

                if (pumps.Count > 0)
                {
                    // Inputs are registered only when every pump has a flow series, so Compute
                    // never looks up a null series.
                    if (pumps.Any(p => p.FlowTimeSeries == null) == false)
                    {
                        var timeSeries = pumps.Select(p => p.FlowTimeSeries);

                        dependencies.RegisterInputs(timeSeries);

                        TimeSeries.IsDisabled = false;
                    }
                }
            }
        }
    }
}
