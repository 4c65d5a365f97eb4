/*
 * Models a pumping group as a persisted entity that owns a list of pumps and level meters and
 * exposes its time series through private reference properties, which are serialized under the
 * public property names. The constructor attaches two computed series, used capacity and
 * unavailable capacity. Their per-instant methods read each pump's flow or availability sample and
 * divide by the group's total capacity. That total is either the configured override or the sum of
 * the pumps' maximum flow capacities. OnInitializeDependencies hands those same pump series to the
 * dependency registry, OnSaveInfluxEntity creates the group flow series when it is absent, and the
 * chart builder lays out pump, flow, run-state and level series for the client.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.TimeSeries;
using Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Water.Entities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Pumping group.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <see cref="OverrideTotalCapacity"/> property is used to override the default/sum calculus of the total capacity based on the
    /// <see cref="Pump.MaxFlowCapacity"/>.
    /// <see cref="TotalCapacity"/> property is used to store the override total capacity. It will be used only if <see cref="OverrideTotalCapacity"/> is true.
    /// </para>
    /// </remarks>
    [DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PumpGroup))]
    [Obsolete("PumpingGroup class is in a migration process, this entity will be removed in the future. Use PumpingStation instead.")]

    public class PumpGroup : PumpStationEquipment
    {
        /// <summary>
        /// Contructor.
        /// </summary>
        public PumpGroup()
        {
            // Both collections start empty, so PumpGroupPumps and LevelMeters are non-null on a
            // freshly constructed group and the compute methods can enumerate them without a null
            // check.
            PumpGroupPumpsCollection = new EntityCollection<Pump>();
            LevelMetersCollection = new EntityCollection<LevelMeter>();
            FlowTimeSeriesReference = new ScalarTimeSeriesReference(true);
            UsedCapacityTimeSeriesReference = new ScalarTimeSeriesReference(true);
            UnavailableCapacityTimeSeriesReference = new ScalarTimeSeriesReference(true);
            ModelFlowTimeSeriesReference = new ScalarTimeSeriesReference();
            // This assignment goes through the UsedCapacityTimeSeries setter into
            // UsedCapacityTimeSeriesReference.Instance, so it only works because that reference
            // was created a few lines above; reordering these lines would dereference a null
            // reference.
            UsedCapacityTimeSeries = new ScalarTimeSeries(new CodedInstantComputeMethod<double>(CalculateUsedCapacity));
            // Same dependency on construction order as the used capacity series:
            // UnavailableCapacityTimeSeriesReference must already exist before its Instance is set
            // here.
            UnavailableCapacityTimeSeries = new ScalarTimeSeries(new CodedInstantComputeMethod<double>(CalculateUnavailablePumpingCapacity));
            DownstreamLevelTimeSeriesReference = new ScalarTimeSeriesReference();
            UpstreamLevelTimeSeriesReference = new ScalarTimeSeriesReference();
        }

        /// <summary>
        /// Gets or sets downstream level.
        /// </summary>
        [ShowTimeSeriesInHierarchy]
        public override ScalarTimeSeries DownstreamLevelTimeSeries
        {
            // The level series are not stored directly; getter and setter read and write the
            // Instance of the serialized reference, so replacing the reference object also changes
            // what this property returns.
            get => DownstreamLevelTimeSeriesReference.Instance;
            set => DownstreamLevelTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Gets or sets upstream level based on input TimeSeries.
        /// </summary>
        [ShowTimeSeriesInHierarchy]
        public override ScalarTimeSeries UpstreamLevelTimeSeries
        {
            get => UpstreamLevelTimeSeriesReference.Instance;
            set => UpstreamLevelTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Overrides the default total capacity calculation with a custom one.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.OverrideTotalCapacity))]
        public bool OverrideTotalCapacity { get; set; }

        /// <summary>
        /// Gets or sets the custom total capacity.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Range(0, double.MaxValue)]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.TotalCapacity))]
        public double TotalCapacity { get; set; }

        /// <inheritdoc />
        public override IReadOnlyList<IPump> Pumps => PumpGroupPumps.ToReadOnlyCollection();

        /// <summary>
        /// Gets the pumps.
        /// </summary>
        public IList<Pump> PumpGroupPumps => PumpGroupPumpsCollection.Collection;

        /// <summary>
        /// Gets the level meters.
        /// </summary>
        public IList<LevelMeter> LevelMeters => LevelMetersCollection.Collection;

        /// <inheritdoc />
        public override ScalarTimeSeries FlowTimeSeries { get => FlowTimeSeriesReference.Instance; set => FlowTimeSeriesReference.Instance = value; }

        /// <inheritdoc />
        [ShowTimeSeriesInHierarchy]
        public override ScalarTimeSeries ModelFlowTimeSeries { get => ModelFlowTimeSeriesReference.Instance; set => ModelFlowTimeSeriesReference.Instance = value; }

        /// <summary>
        /// Gets or sets used capacity calculated by the pump group
        /// </summary>
        public ScalarTimeSeries UsedCapacityTimeSeries { get => UsedCapacityTimeSeriesReference.Instance; set => UsedCapacityTimeSeriesReference.Instance = value; }

        /// <summary>
        /// Gets the unavailable pumping capacity calculated by the pump group.
        /// </summary>
        public ScalarTimeSeries UnavailableCapacityTimeSeries { get => UnavailableCapacityTimeSeriesReference.Instance; set => UnavailableCapacityTimeSeriesReference.Instance = value; }

        /// <summary>
        /// Each private reference is a data member named after its public wrapper property, so the
        /// persisted contract shows the public names while the reference objects carry the actual
        /// data.
        /// </summary>
        [DataMember(Name = nameof(DownstreamLevelTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PumpGroupDownstreamLevelTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.WaterColumnHeight)]
        private ScalarTimeSeriesReference DownstreamLevelTimeSeriesReference { get; set; }

        [DataMember(Name = nameof(UpstreamLevelTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PumpGroupUpstreamLevelTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.WaterColumnHeight)]
        private ScalarTimeSeriesReference UpstreamLevelTimeSeriesReference { get; set; }

        /// <summary>
        /// The pump list is persisted through its EntityCollection wrapper; PumpGroupPumps exposes
        /// the wrapper's inner Collection, so edits made through that list are what gets saved.
        /// </summary>
        [DataMember(Name = nameof(PumpGroupPumps))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PumpGroupPumps))]
        private EntityCollection<Pump> PumpGroupPumpsCollection { get; set; }

        [DataMember(Name = nameof(LevelMeters))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.LevelMeters))]
        private EntityCollection<LevelMeter> LevelMetersCollection { get; set; }

        [DataMember(Name = nameof(FlowTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.FlowTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        private ScalarTimeSeriesReference FlowTimeSeriesReference { get; set; }
        
        [DataMember(Name = nameof(ModelFlowTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModelFlowTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        private ScalarTimeSeriesReference ModelFlowTimeSeriesReference { get; set; }

        /// <summary>
        /// The two computed capacity references are marked as required references and tagged as
        /// percent quantities, although the compute methods produce a fraction from 0 up to a cap
        /// of 1.
        /// </summary>
        [DataMember(Name = nameof(UsedCapacityTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.UsedCapacityTimeSeries))]
        [RequiredEntityReference]
        [StandardInfluxQuantity(StandardQuantities.Percent)]
        private ScalarTimeSeriesReference UsedCapacityTimeSeriesReference { get; set; }

        [DataMember(Name = nameof(UnavailableCapacityTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.UnavailableCapacityTimeSeries))]
        [RequiredEntityReference]
        [StandardInfluxQuantity(StandardQuantities.Percent)]
        private ScalarTimeSeriesReference UnavailableCapacityTimeSeriesReference { get; set; }

        /// <inheritdoc />
        public override void PopulateClientMainChart(ClientCompositionContext context, EntityDetails details)
        {
            // Builds a horizontal, non-scrolling stack in section 0; the pump widget and the main
            // chart become side-by-side panels of it.
            var stack = details.CreateNewSection(EntitiesResources.PumpGroup, 0).CreateStackPanel().WithHorizontalDirection().WithScroll(false);
            // The pump widget panel is added only when at least one pump exists, so an empty group
            // shows just the chart.
            if (PumpGroupPumps?.Any() == true)
            {
                stack.AddPanel(WidgetDisplayConfigurationSize.FixedSmall).CreateEntitiesWidget(this, PumpGroupPumps);
            }

            details.MainChart = stack.AddPanel(WidgetDisplayConfigurationSize.Medium).WithFill().CreateChart();

            // One flow group collects every pump flow series that is set, each labelled with the
            // series name followed by the pump name.
            ChartGroup flowGroup = details.MainChart.CreateGroup(EntitiesResources.Flow);
            // Pump flows
            foreach (Pump pump in PumpGroupPumps.Where(p => p.FlowTimeSeries is not null))
            {
                flowGroup.AddTimeSeries(pump.FlowTimeSeries, ChartDataStyleType.Measure, ChartSerieType.Line, seriesName: pump.FlowTimeSeries.Name + " " + pump.Name);
            }

            // Group flow
            ChartGroup flowChartGroup = details.MainChart.CreateGroup(EntitiesResources.Flow);
            // A second flow group holds the group total; if FlowTimeSeries is null the label still
            // ends in " total" because the null name concatenates as empty.
            var timeSeriesPumpGroup = flowChartGroup.AddTimeSeries(FlowTimeSeries, ChartDataStyleType.Measure, ChartSerieType.Line, seriesName: FlowTimeSeries?.Name + " total");
            if (ModelFlowTimeSeries is not null)
            {
                // The model flow series is chained twice onto the total-flow entry, once in Model
                // style and once in Forecast style.
                timeSeriesPumpGroup.AddTimeSeries(ModelFlowTimeSeries, ChartDataStyleType.Model).AddTimeSeries(ModelFlowTimeSeries, ChartDataStyleType.Forecast);
            }

            // Each pump gets its own chart group named after it with the run series as a step
            // area; fault and out-of-order series are added only when set, and they extend their
            // last value.
            foreach (var pump in PumpGroupPumps)
            {
                var chartGroup = details.MainChart.CreateGroup(pump.Name)
                    .AddTimeSeries(pump.RunTimeSeries, ChartDataStyleType.Measure, ChartSerieType.StepArea);
                if (pump.FaultTimeSeries is not null)
                {
                    chartGroup.CreateScalarTimeSeries(pump.FaultTimeSeries, ChartDataStyleType.Measure, ChartSerieType.StepArea)?.ExtendLastValue(true);
                }

                if (pump.OutOfOrderTimeSeries is not null)
                {
                    chartGroup.CreateScalarTimeSeries(pump.OutOfOrderTimeSeries, ChartDataStyleType.Measure, ChartSerieType.StepArea)?.ExtendLastValue(true);
                }
            }

            // The water-level group is created only when at least one of the two level series
            // exists, so no empty group appears.
            if (DownstreamLevelTimeSeries is not null || UpstreamLevelTimeSeries is not null)
            {
                ChartGroup waterLevelChartGroup = details.MainChart.CreateGroup(EntitiesResources.PumpGroupWaterLevelChartGroupName);
                if (DownstreamLevelTimeSeries is not null)
                {
                    waterLevelChartGroup.AddTimeSeries(DownstreamLevelTimeSeries);
                }

                if (UpstreamLevelTimeSeries is not null)
                {
                    waterLevelChartGroup.AddTimeSeries(UpstreamLevelTimeSeries);
                }
            }
        }

        /// <summary>
        /// Returns used capacity as the summed pump flow divided by total capacity. Example: pumps
        /// of 100 and 50 give a total of 150; flows of 60 and 30 give 90/150 = 0.6, while flows of
        /// 120 and 60 give 180 &gt; 150 and the result is capped at 1.
        /// </summary>
        internal DataSample<double> CalculateUsedCapacity(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
        {
            var totalCapacity = TotalCapacity;
            if (!OverrideTotalCapacity)
            {
                totalCapacity = PumpGroupPumps.Sum(p => p.MaxFlowCapacity);
            }

            // A zero or negative total, from an override of 0 or from pumps with no capacity,
            // yields a missing sample instead of a division by zero.
            if (totalCapacity <= 0)
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            List<DataSample<double>> dataSampleValues = new List<DataSample<double>>();
            // Collects one flow sample per pump at the requested time; the missing samples are
            // kept in this list so their count can be compared with the usable ones below.
            PumpGroupPumps.ForEach(p => dataSampleValues.Add(dataSamples.Get(p.FlowTimeSeries, time)));
            var processableDataSamples = dataSampleValues.Where(v => v.IsNotMissing()).ToList();

            // If every pump's flow is missing, the result is missing rather than zero.
            if (processableDataSamples.Count == 0)
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            double dataSampleSum = processableDataSamples.Sum(d => d.Value);
            var value = dataSampleSum > totalCapacity ? 1 : dataSampleSum / totalCapacity;

            // Quality is derived from the usable samples only and is flagged estimated whenever at
            // least one pump's flow sample was missing.
            DataSampleQuality dataSampleQuality = processableDataSamples.ComputeDefaultDataSampleQualityMethod().WithEstimated(dataSampleValues.Count != processableDataSamples.Count);
            bool validity = processableDataSamples.GetMergedValidity();
            return InfluxDataSampleHelper.CreateRaw(time, value, validity, dataSampleQuality);
        }

        /// <summary>
        /// Returns the share of total capacity held by pumps that are not available. A pump counts
        /// as faulty when its availability sample is missing or not exactly 1, and its
        /// MaxFlowCapacity is added to the faulty sum.
        /// </summary>
        internal DataSample<double> CalculateUnavailablePumpingCapacity(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
        {
            var totalCapacity = TotalCapacity;
            if (!OverrideTotalCapacity)
            {
                totalCapacity = PumpGroupPumps.Sum(p => p.MaxFlowCapacity);
            }

            if (totalCapacity <= 0)
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            // Running sums over all pumps: sumPumpsCapacity is the installed capacity,
            // sumFaultyCapacity the part belonging to unavailable pumps, and estimatedDataSamples
            // records whether any availability sample was missing.
            double sumPumpsCapacity = 0;
            double sumFaultyCapacity = 0;
            var processableDataSamples = new List<DataSample<double>>();
            bool estimatedDataSamples = false;
            foreach (Pump pump in PumpGroupPumps)
            {
                sumPumpsCapacity += pump.MaxFlowCapacity;
                DataSample<double> pumpAvailable = dataSamples.Get(pump.AvailabilityTimeSeries, time);
                // A missing sample is treated as unavailable for the capacity sum, but it is still
                // kept out of the quality and validity inputs below.
                if (pumpAvailable.IsMissing || pumpAvailable.Value != 1)
                {
                    sumFaultyCapacity += pump.MaxFlowCapacity;
                }

                if (pumpAvailable.IsNotMissing())
                {
                    processableDataSamples.Add(pumpAvailable);
                }
                else
                {
                    estimatedDataSamples = true;
                }
            }

            // Only reachable with an override smaller than the pumps' combined capacity, since
            // without override the two sums are equal. The excess is treated as spare capacity.
            // Example: three pumps of 100 with an override of 200 give an excess of 100; one
            // faulty pump gives 100 - 100 = 0, and two faulty pumps give 200 - 100 = 100, so the
            // result is 0.5.
            if (sumPumpsCapacity > totalCapacity)
            {
                sumFaultyCapacity -= sumPumpsCapacity - totalCapacity;
                // Floors the adjusted faulty capacity at 0 so spare capacity never yields a
                // negative share.
                if (sumFaultyCapacity < 0)
                {
                    sumFaultyCapacity = 0;
                }
            }

            // Even though missing pumps were counted as faulty, the result is missing when no pump
            // produced an availability sample.
            if (processableDataSamples.Count == 0)
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            // Capped at 1 for the case where faulty capacity exceeds an override total.
            var value = sumFaultyCapacity > totalCapacity ? 1 : sumFaultyCapacity / totalCapacity;
            DataSampleQuality dataSampleQuality = processableDataSamples.ComputeDefaultDataSampleQualityMethod().WithEstimated(estimatedDataSamples);
            bool validity = processableDataSamples.GetMergedValidity();
            return InfluxDataSampleHelper.CreateRaw(time, value, validity, dataSampleQuality);
        }

        /// <inheritdoc />
        protected override void OnValidate(IObjectValidationContext context)
        {
            // Base validation runs first; then the group is checked through
            // CheckCollectionIsNotEmpty on its pump collection.
            base.OnValidate(context);
            context.CheckCollectionIsNotEmpty(this, PumpGroupPumpsCollection);
        }
        /// <inheritdoc />
        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);
            // On save, the group flow series is created only if the reference has none; the new
            // series is named from resources and computed by a PumpGroupFlowMethod that points
            // back to this group.
            FlowTimeSeriesReference.CreateTimeSeriesIfNotExists(ts =>
            {
                ts.Name = EntitiesResources.FlowTimeSeries;
                ts.ComputeMethod = new PumpGroupFlowMethod() { PumpGroup = this };
            });
        }

        /// <inheritdoc />
        protected override IEnumerable<RunableEquipment> GetGroupChildren(ReadOnlyCollection<EntityBase> entityStore)
        {
            // The group's children for run-state purposes are exactly its pumps; the entity store
            // argument is not consulted.
            return PumpGroupPumps;
        }

        /// <inheritdoc />
        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);
            // The same pump series the compute methods read are passed as dependencies: flow
            // series for used capacity and availability series for unavailable capacity, both
            // through RegisterNonNullTimeSeriesOrDisable.
            dependencies.RegisterNonNullTimeSeriesOrDisable(UsedCapacityTimeSeries, PumpGroupPumps.Select(p => p.FlowTimeSeries).ToArray());
            dependencies.RegisterNonNullTimeSeriesOrDisable(UnavailableCapacityTimeSeries, PumpGroupPumps.Select(p => p.AvailabilityTimeSeries).ToArray());
        }

        /// <inheritdoc />
        protected override void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
        {
            // The entity details view is the same layout as the main chart, built by
            // PopulateClientMainChart.
            PopulateClientMainChart(context, details);
        }
    }
}
