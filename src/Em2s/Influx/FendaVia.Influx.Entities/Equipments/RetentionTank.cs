/*
 * Models a retention tank station whose measured and computed series are all held through time
 * series references, so each public series property reads and writes the instance inside its
 * reference. Two series are computed here: pumped flow, the sum of the flows of descendant pumps,
 * and storage percentage, the volume as a fraction of MaximumVolume. OnInitializeDependencies must
 * run before CalculatePumpedFlow, because it fills the pumps list that the calculation reads and
 * registers those pumps' flows as inputs. The client chart shows volume with its thresholds,
 * scaled to MaximumVolume when one is set, followed by the three flow series.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities
{
	[DataContract(Namespace = InfluxEntityConstants.Namespace)]
	[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RetentionTank))]
	public class RetentionTank : Station, IWaterFlow, IInstantDisplayValidity
	{
		/// <summary>
		/// Stays null until OnInitializeDependencies fills it, and it then holds only pumps that
		/// have a flow series.
		/// </summary>
		private List<Pump> pumps;
		public RetentionTank() 
        {
            // The references are created before the computed series are assigned, because the
            // setters on the following lines write into the reference's Instance.
            VolumeThresholds = new Collection<SensorThreshold>();

            FlowTimeSeriesReference = new ScalarTimeSeriesReference();
            PumpedFlowTimeSeriesReference = new ScalarTimeSeriesReference(true);
            IncommingFlowTimeSeriesReference = new ScalarTimeSeriesReference();
            VolumeTimeSeriesReference = new ScalarTimeSeriesReference();
            StoragePercentageTimeSeriesReference = new ScalarTimeSeriesReference(true);

            // The computed series replace the instances of the pumped flow and storage percentage
            // references, so those two are calculated here rather than read from configuration.
            PumpedFlowTimeSeries = new ScalarTimeSeries(
                CalculatePumpedFlow);
            StoragePercentageTimeSeries = new ScalarTimeSeries(
                CalculateStoragePercentage);
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.InstantDisplayValidity))]
        public InstantDisplayValidity InstantDisplayValidity { get; set; }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.MaximumVolumeM3))]
        [PositiveValue(false)]
        public double MaximumVolume { get; set; }

        [DataMember(Name = nameof(FlowTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.FlowTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        protected ScalarTimeSeriesReference FlowTimeSeriesReference { get; set; }

        [DataMember(Name = nameof(PumpedFlowTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PumpedFlowTimeSeries))]
        [RequiredEntityReference]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        protected ScalarTimeSeriesReference PumpedFlowTimeSeriesReference { get; set; }

        [DataMember(Name = nameof(IncommingFlowTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.IncommingFlowTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        protected ScalarTimeSeriesReference IncommingFlowTimeSeriesReference { get; set; }

        [DataMember(Name = nameof(VolumeTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.VolumeTimeSeries))]
        [RequiredEntityReference]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        private ScalarTimeSeriesReference VolumeTimeSeriesReference { get; set; }

        [DataMember(Name = nameof(StoragePercentageTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.StoragePercentageTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Percent)]
        [RequiredEntityReference]
        private ScalarTimeSeriesReference StoragePercentageTimeSeriesReference { get; set; }

        public ScalarTimeSeries FlowTimeSeries
        {
            get { return FlowTimeSeriesReference.Instance; }
            set { FlowTimeSeriesReference.Instance = value; }
        }

        public ScalarTimeSeries PumpedFlowTimeSeries
        {
            get { return PumpedFlowTimeSeriesReference.Instance; }
            set { PumpedFlowTimeSeriesReference.Instance = value; }
        }

        public ScalarTimeSeries IncommingFlowTimeSeries
        {
            get { return IncommingFlowTimeSeriesReference.Instance; }
            set { IncommingFlowTimeSeriesReference.Instance = value; }
        }

        public ScalarTimeSeries VolumeTimeSeries
        {
            get { return VolumeTimeSeriesReference.Instance; }
            set { VolumeTimeSeriesReference.Instance = value; }
        }

        public ScalarTimeSeries StoragePercentageTimeSeries
        {
            get { return StoragePercentageTimeSeriesReference.Instance; }
            set { StoragePercentageTimeSeriesReference.Instance = value; }
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.VolumeThresholds))]
        public Collection<SensorThreshold> VolumeThresholds { get; set; }

        bool IInstantDisplayValidity.HasRecentData(DateTime time)
        {
            // With no validity setting, data always counts as recent; otherwise recency is judged
            // on the storage percentage series.
            return InstantDisplayValidity == null || InstantDisplayValidity.HasRecentData(time, StoragePercentageTimeSeries);
        }

        /// <summary>
        /// The output flow exposed through IWaterFlow is the pumped flow, not FlowTimeSeries.
        /// </summary>
        ScalarTimeSeries IWaterFlow.OutputFlowTimeSeries =>PumpedFlowTimeSeries;

        ScalarTimeSeries IWaterFlow.IncommingFlowTimeSeries => IncommingFlowTimeSeries;

        protected override void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
        {
            base.PopulateClientEntityDetails(context, details);

            var volumeGroup = details.MainChart
                .GetOrCreateGroup(context.QuantityService.GetQuantity(StandardQuantities.Volume))
                .AddTimeSeries(VolumeTimeSeries);
            if (MaximumVolume > 0)
            {
                // The axis gets 20% headroom above the maximum volume, e.g. a maximum of 500 gives
                // a scale of 0 to 600. With no positive maximum, the axis keeps its default scale.
                volumeGroup.MainVerticalAxis.SetScale(0, MaximumVolume * 1.2);
            }
            details.MainChart.AddAnnotations(VolumeThresholds, StandardQuantities.Volume);
            details.MainChart
                .AddTimeSeries(FlowTimeSeries)
                .AddTimeSeries(IncommingFlowTimeSeries)
                .AddTimeSeries(PumpedFlowTimeSeries);
        }

        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);

            // Pumps without a flow series are dropped here, so CalculatePumpedFlow never queries a
            // null series.
            pumps = EntityStoreExtensions.FindDescendant<Pump>(entities, this)
                .Where(p => p.FlowTimeSeries != null).ToList();

            if (pumps.Count > 0)
            {
                dependencies.RegisterTimeSeries(PumpedFlowTimeSeries, pumps.Select(p => p.FlowTimeSeries).ToArray());
            }
            else
            {
                // With no pumps, the series is disabled instead of being registered with an empty
                // input list.
                PumpedFlowTimeSeries.IsDisabled = true;
            }

            // Storage percentage depends only on the volume series. MaximumVolume is read directly
            // at compute time.
            dependencies.Register(StoragePercentageTimeSeries, VolumeTimeSeries);
        }

        private DataSample<double> CalculatePumpedFlow(TimeSeriesInputsDataSamples inputs, DateTime time, IInstantComputeContext context)
        {
            // Missing pump samples are summed out but still counted. For example, flows of 3.0,
            // missing and 2.5 give a value of 5.5, and the result is marked estimated because only
            // 2 of the 3 pumps reported.
            var values = pumps.Select(p => inputs.Get(p.FlowTimeSeries, time)).ToList();
            var valuesWithoutMissing = values.Where(v => v.IsNotMissing()).ToList();
            // Only when every pump is missing, or there are no pumps, is the result itself
            // missing.
            if (valuesWithoutMissing.Count == 0)
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            var value = valuesWithoutMissing.Sum(d => d.Value);
            // Quality is computed from the reported samples only, and the sample is then flagged
            // as estimated whenever any pump was missing.
            var estimated = ComputeMethodHelper.ComputeDefaultDataSampleQualityMethod(valuesWithoutMissing).WithEstimated(values.Count != valuesWithoutMissing.Count);
            var validity = ComputeMethodHelper.GetMergedValidity(valuesWithoutMissing);

            return InfluxDataSampleHelper.CreateRaw(time, value, validity, estimated);
        }

        /// <summary>
        /// The result is a fraction, not 0 to 100. For example, a maximum of 1000 with a volume of
        /// 250 gives 0.25, and a volume of 1200 is capped at 1. Only the upper end is capped.
        /// </summary>
        private DataSample<double> CalculateStoragePercentage(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
        {
            // A zero or negative MaximumVolume makes every sample missing, which also avoids
            // dividing by zero.
            if (MaximumVolume > 0)
            {
                var volume = dataSamples.GetBeforeOrDefault(VolumeTimeSeries, time);
                if (volume.IsMissing)
                {
                    return InfluxDataSampleHelper.CreateMissing<double>(time);
                }
                var value = volume.Value > MaximumVolume ? 1d : volume.Value / MaximumVolume;

                var estimated = ComputeMethodHelper.ComputeDefaultDataSampleQualityMethod(volume);
                // Validity and quality come straight from the single volume sample used.
                return InfluxDataSampleHelper.CreateRaw(time, value, volume.IsValid, estimated);
            }
            return InfluxDataSampleHelper.CreateMissing<double>(time);
        }
    }
}
