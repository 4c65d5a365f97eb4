/*
 * Computes a pump group's flow at an instant as the sum of its pumps' flow samples.
 * OnInitializeDependencies fixes the pump list and registers their flow series as inputs. The
 * output series stays disabled unless the group has pumps and every one has a flow series. Compute
 * then reads those inputs at each time, and Validate flags a missing group as an error and each
 * flowless pump as a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Core;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Represents a <see cref="PumpGroup"/> time series flow method (m3/s): the sum of the flows of the group's pumps.
    /// </summary>
    [global::System.Runtime.Serialization.DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [global::FendaVia.Em2s.LocalizableDisplayName(typeof(EntitiesResources), "PumpGroup")]
    public class PumpGroupFlowMethod : InstantComputeMethodBase<double>
    {
        /// <summary>
        /// Filled by OnInitializeDependencies (non-null pumps, ordered by name). Until then it is
        /// empty, so Compute returns a missing sample.
        /// </summary>
        private List<Pump> pumps = new List<Pump>();

        public PumpGroupFlowMethod()
        {
            PumpGroupReference = new EntityReference<PumpGroup>();
        }

        /// <summary>
        /// Gets or sets the <see cref="PumpGroup"/> of which the time series method computes the flow.
        /// </summary>
        public PumpGroup PumpGroup
        {
            get
            {
                return PumpGroupReference.Instance;
            }
            set
            {
                PumpGroupReference.Instance = value;
            }
        }

        [global::System.Runtime.Serialization.DataMember(Name = nameof(PumpGroup))]
        [ConfigurationPersistable]
        [global::FendaVia.Em2s.LocalizableDisplayName(typeof(EntitiesResources), "PumpGroup")]
        private EntityReference<PumpGroup> PumpGroupReference { get; set; }

        public override void Validate(IConfigurationVersionObjectValidationContext context)
        {
            base.Validate(context);

            if (PumpGroup == null)
            {
                context.AddRequiredPropertyError(() => PumpGroup);
                // Returning here keeps the pump check below from reading a null group.
                return;
            }

            foreach (var pump in PumpGroup.PumpGroupPumps.Where(p => p != null && p.FlowTimeSeries == null))
            {
                context.AddWarning(EntitiesResources.PumpingStationFlowIsRequiredForThePump0.FormatCurrentUICulture(pump.Name));
            }
        }

        public override DataSample<double> Compute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IInstantComputeContext computeContext)
        {
            var pumpsFlows = pumps.Select(p => inputDataSamples.Get(p.FlowTimeSeries, time)).ToList();
            var notMissingFlows = pumpsFlows.Where(v => v.IsNotMissing()).ToList();

            // With no pumps, or all their flows missing, the result is a missing sample rather
            // than a zero flow.
            if (notMissingFlows.Count == 0)
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            var sum = notMissingFlows.Sum(d => d.Value);
            // Example: three pumps with flows 2.0, 1.5 and missing give a sum of 3.5. That sample
            // is marked estimated because 2 of 3 counts differ.
            var quality = notMissingFlows.ComputeDefaultDataSampleQualityMethod().WithEstimated(pumpsFlows.Count != notMissingFlows.Count);
            var validity = notMissingFlows.GetMergedValidity();

            return InfluxDataSampleHelper.CreateRaw<double>(time, sum, validity, quality);
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            // Disabling first leaves the series off for an absent group, an empty group, or any
            // pump lacking a flow series.
            TimeSeries.IsDisabled = true;
            pumps = PumpGroup?.PumpGroupPumps.Where(p => p != null).OrderBy(p => p.Name).ToList() ?? new List<Pump>();

            if (pumps.Count > 0 && pumps.All(p => p.FlowTimeSeries != null))
            {
                dependencies.RegisterInputs(pumps.Select(p => p.FlowTimeSeries));
                TimeSeries.IsDisabled = false;
            }
        }
    }
}
