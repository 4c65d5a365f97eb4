/*
 * Models a pumping station that groups pumps, an optional weir, level meters and several
 * flow-and-volume sources, and derives computed series from the pumps' own samples. The
 * constructor creates every reference first and then attaches computed series: a theoretical flow
 * that sums pump flows, plus used-capacity and unavailable-capacity ratios. On save,
 * OnSaveInfluxEntity takes the estimated flow from a single child estimation model, picks a
 * reference flow when none is persisted, and fills in series that older entities lack.
 * OnInitializeDependencies registers the pump series that those computations read. The client
 * methods build a chart section with flow, pump and level groups. Rainfall is found by walking the
 * entity hierarchy up to a parent RainArea.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Data;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;
using Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Water.Entities;
using Lordetro.Em2s.Application.Configuration;
using Lordetro.Em2s.Application.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Em2s.Hierarchies;
using Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Shared.Service.Dto;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Em2sExtensions.Hierarchies;
using FendaVia.Influx.Em2sExtensions.DataSources;
namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Pumping station entity
    /// </summary>
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "PumpingStation")]
    public class PumpingStation : PumpStationEquipment, IWaterFlow, IInstantDisplayValidity, IWasteWaterPumpStation, IWaterPumpStationBase, IPumpingStation, IInfluxEntity, IRainfall
    {
        #region Files privates

        /// <summary>
        /// Used by both capacity calculations only when OverrideTotalCapacity is true. Otherwise
        /// those calculations replace it with the sum of the pumps' MaxFlowCapacity.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Range(0, double.MaxValue)]
        [LocalizableDisplayName(typeof(EntitiesResources), "TotalCapacity")]
        public double TotalCapacity { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "OverrideTotalCapacity")]
        public bool OverrideTotalCapacity { get; set; }

        /// <summary>
        /// Private reference that is persisted under the serialized name. The constructor binds its
        /// instance to CalculateUsedCapacity, which produces a ratio capped at 1 rather than a
        /// 0–100 value.
        /// </summary>
        [DataMember(Name = "UsedCapacityTimeSeries")]
        [RequiredEntityReference]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "UsedCapacityTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Percent)]
        ScalarTimeSeriesReference UsedCapacityTimeSeriesReference { get; set; }

        /// <summary>
        /// Reads and writes go through the reference's Instance, so the reference must exist first.
        /// The constructor creates it, and the migration step recreates it when it is null.
        /// </summary>
        public ScalarTimeSeries UsedCapacityTimeSeries
        {
            get { return UsedCapacityTimeSeriesReference.Instance; }
            set { UsedCapacityTimeSeriesReference.Instance = value; }
        }

        /// <summary>
        /// Backed by CalculateUnavailablePumpingCapacity. OnInitializeDependencies allows this
        /// series to be null and checks for that before registering it.
        /// </summary>
        [DataMember(Name = "UnavailableCapacityTimeSeries")]
        [RequiredEntityReference]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "UnavailableCapacityTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Percent)]
        ScalarTimeSeriesReference UnavailableCapacityTimeSeriesReference { get; set; }

        public ScalarTimeSeries UnavailableCapacityTimeSeries
        {
            get { return UnavailableCapacityTimeSeriesReference.Instance; }
            set { UnavailableCapacityTimeSeriesReference.Instance = value; }
        }

        /// <summary>
        /// Unlike most references here, this one is created without the true flag in the
        /// constructor. It is plotted next to ModelFlowTimeSeries in the main chart, in both model
        /// and forecast styles.
        /// </summary>
        [DataMember(Name = "ReferencedModelFlowTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "ReferencedModelFlowTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        ScalarTimeSeriesReference ReferencedModelFlowTimeSeriesReference { get; set; }

        /// <summary>
        /// Overrides the base property so that it reads and writes through
        /// ModelFlowTimeSeriesReference, which is declared further down.
        /// </summary>
        [ShowTimeSeriesInHierarchy]
        public override ScalarTimeSeries ModelFlowTimeSeries
        {
            get => ModelFlowTimeSeriesReference.Instance;
            set => ModelFlowTimeSeriesReference.Instance = value;
        }
        [DataMember(Name = "DownstreamLevelTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "PumpGroupDownstreamLevelTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.WaterElevation)]
        ScalarTimeSeriesReference DownstreamLevelTimeSeriesReference { get; set; }
        /// <summary>
        /// Drawn by PopulateClientStreamLevelsGroup when it is set.
        /// </summary>
        public override ScalarTimeSeries DownstreamLevelTimeSeries
        {
            get => DownstreamLevelTimeSeriesReference.Instance;
            set => DownstreamLevelTimeSeriesReference.Instance = value;
        }

        [DataMember(Name = "UpstreamLevelTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "PumpGroupUpstreamLevelTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.WaterElevation)]
        ScalarTimeSeriesReference UpstreamLevelTimeSeriesReference { get; set; }

        public override ScalarTimeSeries UpstreamLevelTimeSeries
        {
            get => UpstreamLevelTimeSeriesReference.Instance;
            set => UpstreamLevelTimeSeriesReference.Instance = value;
        }

        [DataMember (Name = "ModelFlowTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName (typeof(EntitiesResources) , "ModelFlowTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Flow)]

        ScalarTimeSeriesReference ModelFlowTimeSeriesReference { get; set; }

        /// <summary>
        /// HasRecentData checks this object only when it is non-null and Enable is true. Its
        /// ValidityThreshold sets how old the pumps' latest run sample may be.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "InstantDisplayValidity")]
        public InstantDisplayValidity InstantDisplayValidity { get; set; }

        [DataMember(Name = "PumpingStationType")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "PumpingStationType")]
        public PumpingStationType Type { get; set; }

        /// <summary>
        /// Exposes AssociatedPumps, so an empty collection comes back when no pump collection
        /// exists.
        /// </summary>
        public override IReadOnlyList<IPump> Pumps => AssociatedPumps;

        [DataMember(Name = "MeasuredIncommingFlow")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "MeasuredIncomingFlowTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        protected EntityReference<EmbeddedFlowAndVolumes> MeasuredIncommingFlowReference { get; set; }

        /// <summary>
        /// SetReferenceFlow chooses this first when no reference flow has been persisted.
        /// </summary>
        [DataMember(Name = "MeasuredOutcomingFlow")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "MeasuredOutcomingFlowTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        protected EntityReference<EmbeddedFlowAndVolumes> MeasuredOutcomingFlowReference { get; set; }

        /// <summary>
        /// SetEstimatedFlow fills this from the child flow-estimation model during save.
        /// </summary>
        [DataMember(Name = "EstimatedFlow")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "EstimatedFlowTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        protected EntityReference<FlowAndVolumes> EstimatedFlowReference { get; set; }

        /// <summary>
        /// Holds the embedded flow built by SetTheoricalFlow, whose flow series is computed by
        /// ComputeTheoricalFlow.
        /// </summary>
        [DataMember(Name = "TheoricalFlow")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "TheoricalFlowTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        EntityReference<EmbeddedFlowAndVolumes> TheoricalFlowReference { get; set; }

        /// <summary>
        /// Required reference, checked by OnValidate. FlowTimeSeries, OutputFlowTimeSeries and the
        /// hourly and daily volume properties all read through it, so each of them is null while it
        /// is unset.
        /// </summary>
        [DataMember(Name = "ReferenceFlow")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "ReferenceFlowTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        [RequiredEntityReference]
        EntityReference<FlowAndVolumesBase> ReferenceFlowReference { get; set; }

        [DataMember(Name = "ExternalFlowAndVolumes")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "ExternalFlowAndVolumes")]
        public EntityCollection<ExternalFlowAndVolumes> ExternalFlowAndVolumesCollection { get; set; }

        public IList<ExternalFlowAndVolumes> ExternalFlowAndVolumes => ExternalFlowAndVolumesCollection.Collection;

        public FlowAndVolumesBase ReferenceFlow
        {
            get
            {
                return ReferenceFlowReference.Instance;
            }
            set
            {
                ReferenceFlowReference.Instance = value;
            }
        }

        public EmbeddedFlowAndVolumes MeasuredIncommingFlow
        {
            get
            {
                return MeasuredIncommingFlowReference.Instance;
            }
            set
            {
                MeasuredIncommingFlowReference.Instance = value;
            }
        }
        public EmbeddedFlowAndVolumes MeasuredOutcomingFlow
        {
            get
            {
                return MeasuredOutcomingFlowReference.Instance;
            }
            set
            {
                MeasuredOutcomingFlowReference.Instance = value;
            }
        }

        public ScalarTimeSeries ReferencedModelFlowTimeSeries
        {
            get => ReferencedModelFlowTimeSeriesReference.Instance;
            set => ReferencedModelFlowTimeSeriesReference.Instance = value;
        }

        [DataMember(Name = "ModeledDownstreamLevelTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName (typeof(EntitiesResources) , "ModeledDownstreamLevelTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.WaterElevation)]
        ScalarTimeSeriesReference ModeledDownstreamLevelTimeSeriesReference { get; set; }

        [DataMember (Name = "ModeledUpstreamLevelTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName (typeof(EntitiesResources) , "ModeledUpstreamLevelTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.WaterElevation)]
        ScalarTimeSeriesReference ModeledUpstreamLevelTimeSeriesReference { get; set; }

        public ScalarTimeSeries ModeledDownstreamLevelTimeSeries
        {
            get => ModeledDownstreamLevelTimeSeriesReference.Instance;
            set => ModeledDownstreamLevelTimeSeriesReference.Instance = value;
        }

        public ScalarTimeSeries ModeledUpstreamLevelTimeSeries
        {
            get => ModeledUpstreamLevelTimeSeriesReference.Instance;
            set => ModeledUpstreamLevelTimeSeriesReference.Instance = value;
        }

        public FlowAndVolumes EstimatedFlow
        {
            get
            {
                return EstimatedFlowReference.Instance;
            }
            set
            {
                EstimatedFlowReference.Instance = value;
            }
        }

        public EmbeddedFlowAndVolumes TheoricalFlow
        {
            get
            {
                return TheoricalFlowReference.Instance;
            }
            set
            {
                TheoricalFlowReference.Instance = value;
            }
        }

        /// <summary>
        /// Holds either a PumpingStationTimeSeriesLevel or a PumpingStationFixedValueLevel.
        /// PopulateClientEntityLevelsGroup tests for both subtypes and draws a fixed value as a
        /// line annotation.
        /// </summary>
        [DataMember(Name = "LowLevelTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "LowLevelTimeSeries")]
        public PumpingStationLevelBase LowLevelTimeSeries { get; set; }

        [DataMember(Name = "HighLevelTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "HighLevelTimeSeries")]
        public PumpingStationLevelBase HighLevelTimeSeries { get; set; }

        [DataMember(Name = "WetWellLevelTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "WetWellLevelTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.WaterElevation)]
        ScalarTimeSeriesReference WetWellLevelTimeSeriesReference { get; set; }

        public ScalarTimeSeries WetWellLevelTimeSeries
        {
            get => WetWellLevelTimeSeriesReference.Instance;
            set => WetWellLevelTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Gives the same series as FlowTimeSeries, taken from the reference flow.
        /// </summary>
        public ScalarTimeSeries OutputFlowTimeSeries => ReferenceFlow?.FlowTimeSeries;
        /// <summary>
        /// Alias of MeasuredIncommingFlowTimeSeries. It is null when no measured incoming flow is
        /// attached.
        /// </summary>
        public ScalarTimeSeries IncommingFlowTimeSeries => MeasuredIncommingFlowTimeSeries;

        public ScalarTimeSeries MeasuredIncommingFlowTimeSeries => MeasuredIncommingFlow?.FlowTimeSeries;

        public ScalarTimeSeries MeasuredIncommingHourlyVolumeTimeSeries => MeasuredIncommingFlow?.HourlyVolumeTimeSeries;

        public ScalarTimeSeries MeasuredIncommingDailyVolumeTimeSeries => MeasuredIncommingFlow?.DailyVolumeTimeSeries;

        public ScalarTimeSeries MeasuredOutcomingFlowTimeSeries => MeasuredOutcomingFlow?.FlowTimeSeries;
        public ScalarTimeSeries MeasuredOutcomingHourlyVolumeTimeSeries => MeasuredOutcomingFlow?.HourlyVolumeTimeSeries;
        public ScalarTimeSeries MeasuredOutcomingDailyVolumeTimeSeries => MeasuredOutcomingFlow?.DailyVolumeTimeSeries;

        /// <summary>
        /// The setter discards its value, so this series always follows whichever object
        /// ReferenceFlow points to.
        /// </summary>
        public override ScalarTimeSeries FlowTimeSeries { get => ReferenceFlow?.FlowTimeSeries; set { } }

        public ScalarTimeSeries HourlyVolumeTimeSeries => ReferenceFlow?.HourlyVolumeTimeSeries;

        public ScalarTimeSeries DailyVolumeTimeSeries => ReferenceFlow?.DailyVolumeTimeSeries;
        /// <summary>
        /// Serialized view of the reference flow's series references. The empty setter means a
        /// deserialized value is dropped and the getter keeps reflecting ReferenceFlow.
        /// </summary>
        [DataMember(Name = "FlowTimeSeries")]
        [LocalizableDisplayName(typeof(EntitiesResources), "FlowTimeSeries")]
        ScalarTimeSeriesReference FlowTimeSeriesReference { get => ReferenceFlow?.FlowTimeSeriesReference; set { } }

        [DataMember(Name = "HourlyVolumeTimeSeries")]
        [LocalizableDisplayName(typeof(EntitiesResources), "HourlyVolume")]
        ScalarTimeSeriesReference HourlyVolumeTimeSeriesReference { get => ReferenceFlow?.HourlyVolumeTimeSeriesReference; set { } }

        [DataMember(Name = "DailyVolumeTimeSeries")]
        [LocalizableDisplayName(typeof(EntitiesResources), "DailyVolume")]
        ScalarTimeSeriesReference DailyVolumeTimeSeriesReference { get => ReferenceFlow?.DailyVolumeTimeSeriesReference; set { } }

        /// <summary>
        /// Same pattern for the measured incoming flow: these are read-only in effect, and each is
        /// null while MeasuredIncommingFlow is null.
        /// </summary>
        [DataMember(Name = "MeasuredIncommingFlowTimeSeries")]
        [LocalizableDisplayName(typeof(EntitiesResources), "MeasuredIncomingFlowTimeSeries")]
        ScalarTimeSeriesReference MeasuredIncommingFlowTimeSeriesReference { get => MeasuredIncommingFlow?.FlowTimeSeriesReference; set { } }

        [DataMember(Name = "MeasuredIncommingHourlyVolumeTimeSeries")]
        [LocalizableDisplayName(typeof(EntitiesResources), "MeasuredIncommingHourlyVolume")]
        ScalarTimeSeriesReference MeasuredIncommingHourlyVolumeTimeSeriesReference { get => MeasuredIncommingFlow?.HourlyVolumeTimeSeriesReference; set { } }

        [DataMember(Name = "MeasuredIncommingDailyVolumeTimeSeries")]
        [LocalizableDisplayName(typeof(EntitiesResources), "MeasuredIncommingDailyVolume")]
        ScalarTimeSeriesReference MeasuredIncommingDailyVolumeTimeSeriesReference { get => MeasuredIncommingFlow?.DailyVolumeTimeSeriesReference; set { } }

        /// <summary>
        /// Same pattern for the measured outgoing flow.
        /// </summary>
        [DataMember(Name = "MeasuredOutcomingFlowTimeSeries")]
        [LocalizableDisplayName(typeof(EntitiesResources), "MeasuredOutcomingFlowTimeSeries")]
        ScalarTimeSeriesReference MeasuredOutcomingFlowTimeSeriesReference { get => MeasuredOutcomingFlow?.FlowTimeSeriesReference; set { } }

        [DataMember(Name = "MeasuredOutcomingHourlyVolumeTimeSeries")]
        [LocalizableDisplayName(typeof(EntitiesResources), "MeasuredOutcomingHourlyVolume")]
        ScalarTimeSeriesReference MeasuredOutcomingHourlyVolumeTimeSeriesReference { get => MeasuredOutcomingFlow?.HourlyVolumeTimeSeriesReference; set { } }

        [DataMember(Name = "MeasuredOutcomingDailyVolumeTimeSeries")]
        [LocalizableDisplayName(typeof(EntitiesResources), "MeasuredOutcomingDailyVolume")]
        ScalarTimeSeriesReference MeasuredOutcomingDailyVolumeTimeSeriesReference { get => MeasuredOutcomingFlow?.DailyVolumeTimeSeriesReference; set { } }

        /// <summary>
        /// Null when LevelMetersCollection is null. The constructor always creates that collection.
        /// </summary>
        public IList<LevelMeter> LevelMeters => LevelMetersCollection?.Collection;

        [DataMember(Name = "LevelMeters")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "LevelMeters")]
        EntityCollection<LevelMeter> LevelMetersCollection { get; set; }

        /// <summary>
        /// Persisted in configuration, but it is not a DataMember, so it is not part of the data
        /// contract.
        /// </summary>
        [ConfigurationPersistable]
        EntityReference<Weir> WeirReference { get; set; }

        [ConfigurationPersistable]
        EntityCollection<Pump> PumpCollection { get; set; }

        /// <summary>
        /// Returns a new empty Collection when PumpCollection is null, so callers can iterate
        /// without a null check. Pumps added to that temporary collection are not kept.
        /// </summary>
        internal Collection<Pump> AssociatedPumps
        {
            get
            {
                if (PumpCollection == null)
                {
                    return new Collection<Pump>();
                }
                return PumpCollection.Collection;
            }
        }

        /// <summary>
        /// The setter creates the reference on demand before assigning, so it also works after a
        /// load that left WeirReference null.
        /// </summary>
        public Weir Weir
        {
            get => WeirReference?.Instance;
            internal set
            {
                if (WeirReference == null)
                {
                    WeirReference = new EntityReference<Weir>();
                }
                WeirReference.Instance = value;
            }
        }

        /// <summary>
        /// Both overflow series come from the linked weir and are null when no weir is set.
        /// </summary>
        public ScalarTimeSeries OverflowStateTimeSeries => Weir?.OverflowTimeSeries;

        public ScalarTimeSeries OverflowFlowTimeSeries => Weir?.FlowTimeSeries;

        /// <summary>
        /// Recomputed on every read through the hierarchy service; nothing is cached.
        /// </summary>
        public ScalarTimeSeries RainfallTimeSeries => GetRainfallTimeSeries();

        public IRainfall RainfallEntity => this;

        #endregion

        #region Constructeurs
        /// <summary>
        /// Every reference must exist before the computed series are assigned below, because those
        /// property setters write through Instance. ReferenceFlow is left unset here; it is chosen
        /// during save.
        /// </summary>
        public PumpingStation()
        {
            ReferenceFlowReference = new EntityReference<FlowAndVolumesBase>();
            InstantDisplayValidity = new InstantDisplayValidity();
            MeasuredIncommingFlowReference = new EntityReference<EmbeddedFlowAndVolumes>(true);
            MeasuredOutcomingFlowReference = new EntityReference<EmbeddedFlowAndVolumes>(true);
            TheoricalFlowReference = new EntityReference<EmbeddedFlowAndVolumes>(true);
            EstimatedFlowReference = new EntityReference<FlowAndVolumes>(true);
            ExternalFlowAndVolumesCollection = new EntityCollection<ExternalFlowAndVolumes>();
            UsedCapacityTimeSeriesReference = new ScalarTimeSeriesReference(true);
            UnavailableCapacityTimeSeriesReference = new ScalarTimeSeriesReference(true);
            ReferencedModelFlowTimeSeriesReference = new ScalarTimeSeriesReference();
            DownstreamLevelTimeSeriesReference = new ScalarTimeSeriesReference();
            UpstreamLevelTimeSeriesReference = new ScalarTimeSeriesReference();
            ModeledUpstreamLevelTimeSeriesReference = new ScalarTimeSeriesReference(true);
            ModeledDownstreamLevelTimeSeriesReference = new ScalarTimeSeriesReference(true);
            ModelFlowTimeSeriesReference = new ScalarTimeSeriesReference(true);
            WetWellLevelTimeSeriesReference = new ScalarTimeSeriesReference(true);
            WeirReference = new EntityReference<Weir>();
            // Needs TheoricalFlowReference, which was created above.
            SetTheoricalFlow();
            UsedCapacityTimeSeries = new ScalarTimeSeries(CalculateUsedCapacity);
            UnavailableCapacityTimeSeries = new ScalarTimeSeries(CalculateUnavailablePumpingCapacity);
            LevelMetersCollection = new EntityCollection<LevelMeter>();
            PumpCollection = new EntityCollection<Pump>();
        }
        #endregion

        #region Func de calcul (TS)

        /// <summary>
        /// Computes the share of total capacity that the pumps are using at one instant. Total
        /// capacity is TotalCapacity when overridden, otherwise the sum of the pumps'
        /// MaxFlowCapacity. Each pump's flow sample is read, missing ones are dropped, and the
        /// remaining flows are summed and divided by the total. Example: capacities 100 and 50 give
        /// a total of 150; flows of 60 and a missing sample give 60/150 = 0.4, marked estimated
        /// because one sample was missing.
        /// </summary>
        internal DataSample<double> CalculateUsedCapacity(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
        {

            // Calcul de la capacité totale à utiliser
            double totalCapacity = this.TotalCapacity;
            if (!this.OverrideTotalCapacity)
            {
                totalCapacity = this.Pumps.Sum(p => (p as Pump).MaxFlowCapacity);
            }

            // Guards the division below. With no pumps and no override the total is 0, so the
            // result is a missing sample.
            if (totalCapacity <= 0)
            {
                return TimeSeries.InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            // Calcul du débit total dispo des pompes
            List<DataSample<double>> values = new List<DataSample<double>>();
            this.Pumps.ForEach(p => values.Add(dataSamples.Get((p as Pump).FlowTimeSeries, time)));
            List<DataSample<double>> datas = values.Where(v => DataSampleHelper.IsNotMissing(v)).ToList();
            // A missing sample is returned when no pump has a usable flow value at this time.
            if (datas.Count == 0)
            {
                return TimeSeries.InfluxDataSampleHelper.CreateMissing<double>(time);
            }
            var sum = datas.Sum(d => d.Value);
            // Flows above capacity are capped. For example, 200 against 150 gives 1.
            var usedCapacity = sum > totalCapacity ? 1 : sum / totalCapacity;

            // The quality is marked estimated whenever at least one pump's sample was missing.
            DataSampleQuality quality = datas.ComputeDefaultDataSampleQualityMethod().WithEstimated(values.Count != datas.Count);
            bool validity = datas.GetMergedValidity();

            return TimeSeries.InfluxDataSampleHelper.CreateRaw(time, usedCapacity, validity, quality);
        }

        /// <summary>
        /// Computes the share of total capacity that is unavailable. A pump's MaxFlowCapacity
        /// counts as unavailable when its availability sample is missing or not exactly 1. When
        /// installed capacity exceeds the total, the surplus is subtracted first. Example:
        /// TotalCapacity overridden to 100, two pumps of 60 each, one unavailable: 60 − (120 − 100)
        /// = 40, giving 0.4.
        /// </summary>
        internal DataSample<double> CalculateUnavailablePumpingCapacity(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
        {
            // Calcul de la capacité totale à utiliser
            double totalCapacity = this.TotalCapacity;
            if (!this.OverrideTotalCapacity)
            {
                totalCapacity = this.Pumps.Sum(p => (p as Pump).MaxFlowCapacity);
            }

            if (totalCapacity <= 0)
            {
                return TimeSeries.InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            double pumpCapacitySum = 0;
            double pumpUnavailableCapacity = 0;
            List<DataSample<double>> datas = new List<DataSample<double>>();
            bool missingData = false;

            foreach (var p in this.Pumps.OfType<Pump>())
            {
                pumpCapacitySum += p.MaxFlowCapacity;

                var availability = dataSamples.Get(p.AvailabilityTimeSeries, time);
                // A missing availability sample still counts the pump as unavailable. The block
                // below then marks the result estimated.
                if (availability.IsMissing || availability.Value != 1)
                {
                    pumpUnavailableCapacity += p.MaxFlowCapacity;
                }

                if (DataSampleHelper.IsNotMissing(availability))
                {
                    datas.Add(availability);
                }
                else
                {
                    missingData = true;
                }
            }

            // Without the override both sums match when every pump is a Pump, so in practice this
            // applies when an overridden capacity is lower than the installed capacity. The result
            // is floored at 0.
            if (pumpCapacitySum > totalCapacity)
            {
                pumpUnavailableCapacity -= pumpCapacitySum - totalCapacity;

                if (pumpUnavailableCapacity < 0)
                {
                    pumpUnavailableCapacity = 0;
                }
            }

            // A missing sample is returned when no pump supplied an availability value, including
            // when there are no pumps.
            if (datas.Count == 0)
            {
                return TimeSeries.InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            // Capped at 1 so the ratio never exceeds full capacity.
            var unavailablePercent = pumpUnavailableCapacity > totalCapacity ? 1 : pumpUnavailableCapacity / totalCapacity;

            DataSampleQuality quality = datas.ComputeDefaultDataSampleQualityMethod().WithEstimated(missingData);
            bool validity = datas.GetMergedValidity();

            return TimeSeries.InfluxDataSampleHelper.CreateRaw(time, unavailablePercent, validity, quality);
        }

        #endregion

        #region Méthodes

        /// <summary>
        /// Returns true when the check is absent or disabled. Otherwise it takes the latest sample
        /// time across the RunTimeSeries of descendant pumps found in the execution entity store.
        /// It returns false when that time is older than time minus ValidityThreshold. Example:
        /// time 12:00, threshold 1 h, latest 10:30 gives false. With no pumps or no samples,
        /// lastTime stays MinValue, so the result is false.
        /// </summary>
        public bool HasRecentData(DateTime time)
        {
            if (InstantDisplayValidity != null && InstantDisplayValidity.Enable)
            {
                var relatedTimeSeries = ServiceProvider.GetService<Execution.IExecutionEntityStore>().FindDescendant<Pump>(this)
                    .Where(e => e.RunTimeSeries != null)
                    .Select(e => e.RunTimeSeries);

                DateTime lastTime = DateTime.MinValue;

                foreach (var ts in relatedTimeSeries)
                {
                    DataSample<double> data = ts.GetDataSample(time);
                    if (data != null && data.Time > lastTime)
                    {
                        lastTime = data.Time;
                    }
                }

                if (lastTime < time - InstantDisplayValidity.ValidityThreshold)
                {
                    // Les séries de dépendance concernées sont trop vieilles par rapport à la validité voulue
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Acts only when exactly one child PumpingFlowEstimationModel exists; with zero or
        /// several, EstimatedFlow is left as it is. Configuration validation reports more than one
        /// model as an error. The flow series is reassigned only when its Id differs from the
        /// model's profile series.
        /// </summary>
        public void SetEstimatedFlow(IInfluxEntitySaveChangesContext context)
        {
            var entities = context.GetChildren<PumpingFlowEstimationModel>(this.Id);

            if (entities.Length == 1)
            {
                var model = entities[0];
                if (model != null)
                {
                    if (EstimatedFlow?.FlowTimeSeries?.Id != model.FlowProfileTimeSeries?.Id)
                    {
                        EstimatedFlow ??= new FlowAndVolumes();
                        EstimatedFlow.Name = EntitiesResources.EstimatedFlowTimeSeries; // pour avoir toujours le même nom à l'enregistrement pour s'assurer qu'il reste toujours le même.
                        EstimatedFlow.FlowTimeSeries = model.FlowProfileTimeSeries;
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when no reference flow id is stored. It prefers the measured outgoing flow,
        /// then the theoretical flow if its series has a coded compute method. Otherwise the
        /// reference stays empty and is caught by the check in OnValidate.
        /// </summary>
        void SetReferenceFlow()
        {
            if (!ReferenceFlowReference.Id.HasValue)
            {
                if (MeasuredOutcomingFlow != null)
                {
                    ReferenceFlow = MeasuredOutcomingFlow;
                }
                else if (TheoricalFlow?.FlowTimeSeries?.IsCodedComputeMethod == true)
                {
                    ReferenceFlow = TheoricalFlow;
                }
            }
        }

        /// <summary>
        /// Always builds a fresh embedded flow whose flow series is computed by
        /// ComputeTheoricalFlow, replacing any previous theoretical flow.
        /// </summary>
        void SetTheoricalFlow()
        {
            EmbeddedFlowAndVolumes theoricalFlowAndVolumes = new EmbeddedFlowAndVolumes();
            theoricalFlowAndVolumes.Name = EntitiesResources.TheoricalFlowTimeSeries;
            theoricalFlowAndVolumes.FlowTimeSeries = new ScalarTimeSeries(ComputeTheoricalFlow)
            {
                Name = EntitiesResources.FlowTimeSeries,
                IsDisabled = false,
            };
            TheoricalFlow = theoricalFlowAndVolumes;
        }

        /// <summary>
        /// set les valeurs pour les données manquantes pour les stations de pompage qui ont été migré de versions antérieures.
        /// </summary>
        void SetMigratedPumpingStationMissingData()
        {
            // Rebuilding the theoretical flow also forces ReferenceFlow to it. Because this step
            // runs after SetReferenceFlow during save, it overrides any reference chosen there.
            if (TheoricalFlow == null)
            {
                SetTheoricalFlow();
                ReferenceFlow = TheoricalFlow;
            }
            // Each reference is restored before the series check that follows it, because the
            // series getter dereferences the reference.
            if (UnavailableCapacityTimeSeriesReference == null)
            {
                UnavailableCapacityTimeSeriesReference = new ScalarTimeSeriesReference(true);
            }
            if (UnavailableCapacityTimeSeries == null)
            {
                UnavailableCapacityTimeSeries = new ScalarTimeSeries(CalculateUnavailablePumpingCapacity);
                UnavailableCapacityTimeSeries.Name = EntitiesResources.UnavailableCapacityTimeSeries;
            }
            if (UsedCapacityTimeSeriesReference == null)
            {
                UsedCapacityTimeSeriesReference = new ScalarTimeSeriesReference(true);
            }
            if (UsedCapacityTimeSeries == null)
            {
                UsedCapacityTimeSeries = new ScalarTimeSeries(CalculateUsedCapacity);
                UsedCapacityTimeSeries.Name = EntitiesResources.UsedCapacityTimeSeries;
            }
            // A missing run series is rebuilt from the inherited CalculateRun.
            if (RunTimeSeries == null)
            {
                var executionTimeSerie = new ScalarTimeSeries(CalculateRun);
                executionTimeSerie.Name = EntitiesResources.RunTimeSeries;
                RunTimeSeries = executionTimeSerie;
            }
        }

        /// <summary>
        /// Prefixes the flow, hourly and daily series names with the category in brackets. When
        /// this flow matches the reference flow by series Id, it also appends the Reference label.
        /// Example: category "C" and name "Flow" give "[C] Flow", then "[C] Flow (Reference)" when
        /// it is the reference. Null flows are skipped.
        /// </summary>
        private void UpdateSeriesName(FlowAndVolumesBase flowAndVolumes, string categoryName)
        {
            if (flowAndVolumes == null)
            {
                return;
            }

            flowAndVolumes.FlowTimeSeries.Name = $"[{categoryName}] {flowAndVolumes.FlowTimeSeries.Name}";
            flowAndVolumes.HourlyVolumeTimeSeries.Name = $"[{categoryName}] {flowAndVolumes.HourlyVolumeTimeSeries.Name}";
            flowAndVolumes.DailyVolumeTimeSeries.Name = $"[{categoryName}] {flowAndVolumes.DailyVolumeTimeSeries.Name}";

            if (ReferenceFlow?.FlowTimeSeries?.Id == flowAndVolumes.FlowTimeSeries?.Id)
            {
                flowAndVolumes.FlowTimeSeries.Name = $"{flowAndVolumes.FlowTimeSeries.Name} ({EntitiesResources.Reference})";
                flowAndVolumes.HourlyVolumeTimeSeries.Name = $"{flowAndVolumes.HourlyVolumeTimeSeries.Name} ({EntitiesResources.Reference})";
                flowAndVolumes.DailyVolumeTimeSeries.Name = $"{flowAndVolumes.DailyVolumeTimeSeries.Name} ({EntitiesResources.Reference})";
            }
        }

        #endregion

        #region Overrides

        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            // ReferenceFlowReference is marked RequiredEntityReference; this check enforces it.
            context.CheckEntityReferenceIsNotNull(this, ReferenceFlowReference);
        }

        /// <summary>
        /// Configuration checks on descendants: more than one linked weir is an error, no pump is
        /// only a warning, and more than one flow-estimation model is an error. The last check
        /// matches SetEstimatedFlow, which uses a model only when there is exactly one.
        /// </summary>
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);

            var weirs = context.EntityStore.FindDescendant<Weir>(this);

            if (weirs?.Count() > 1)
            {
                string message = StringHelper.FormatCurrentCulture(EntitiesResources.MultipleLinkedWeirsErrorMessage, Name);
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Configuration, message));
            }

            if (!context.EntityStore.FindDescendant<Pump>(this).Any())
            {
                context.AddWarning(StringHelper.FormatCurrentCulture(EntitiesResources.PumpingStationPumpWarningMessage, Name));
            }

            // Validations du flow estimation
            if (context.EntityStore.FindDescendant<PumpingFlowEstimationModel>(this).Count() > 1)
            {
                string message = StringHelper.FormatCurrentCulture(EntitiesResources.MultipleFlowEstimationModelErrorMessage, Name);
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Configuration, message));
            }
        }

        /// <summary>
        /// Registers the pump series that each computed series reads through dataSamples.
        /// Theoretical flow and used capacity read pump flows, and unavailable capacity reads pump
        /// availability. Nothing is registered when there are no pumps.
        /// </summary>
        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);

            if (AssociatedPumps.Count > 0)
            {
                if (TheoricalFlow?.FlowTimeSeries != null)
                {
                    dependencies.RegisterNonNullTimeSeriesOrDisable(TheoricalFlow.FlowTimeSeries, AssociatedPumps.Select(p => p.FlowTimeSeries).ToArray());
                }

                if (UsedCapacityTimeSeries != null)
                {
                    dependencies.RegisterNonNullTimeSeriesOrDisable(UsedCapacityTimeSeries, AssociatedPumps.Select(p => p.FlowTimeSeries).ToArray());
                }

                // UnavailableCapacityTimeSeries peut être null sur certains pompages
                if (UnavailableCapacityTimeSeries != null)
                {
                    dependencies.RegisterNonNullTimeSeriesOrDisable(UnavailableCapacityTimeSeries, AssociatedPumps.Select(p => p.AvailabilityTimeSeries).ToArray());
                }
            }
        }

        /// <summary>
        /// Pumps without a Location inherit the station's Location. The category prefixes are then
        /// applied to the flow series names for display.
        /// </summary>
        protected override void OnInitializeSimulation(SimulationInitializationContext context)
        {
            base.OnInitializeSimulation(context);

            foreach (var pump in AssociatedPumps)
            {
                if (pump.Location == null)
                {
                    pump.Location = this.Location;
                }
            }

            UpdateSeriesName(TheoricalFlow, EntitiesResources.TheoricalFlowTimeSeries);
            UpdateSeriesName(EstimatedFlow, EntitiesResources.EstimatedFlowTimeSeries);
            UpdateSeriesName(MeasuredIncommingFlow, EntitiesResources.IncomingFlow);
            UpdateSeriesName(MeasuredOutcomingFlow, EntitiesResources.MeasuredOutcomingFlowTimeSeries);
        }

        /// <summary>
        /// Sums the non-missing flow samples of pumps that have a flow series. Example: 30, 20 and
        /// a missing sample give 50, marked estimated. When every sample is missing, or there are
        /// no pumps, a missing sample is returned.
        /// </summary>
        internal DataSample<double> ComputeTheoricalFlow(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
        {
            var doubleDatas = this.AssociatedPumps?.Where(p => p.FlowTimeSeries != null).Select(p => dataSamples.Get(p.FlowTimeSeries, time)).ToList();

            var notMissing = doubleDatas?.Where(v => DataSampleHelper.IsNotMissing(v)).ToList();

            if (notMissing == null || notMissing.Count == 0)
            {
                return DataSampleHelper.CreateMissing<double>(time);
            }

            var value = notMissing.Sum(d => d.Value);


            DataSampleQuality quality = notMissing.ComputeDefaultDataSampleQualityMethod().WithEstimated(doubleDatas.Count != notMissing.Count);
            bool validity = notMissing.GetMergedValidity();

            return DataSampleHelper.CreateRaw(time, value, validity, quality);
        }

        /// <summary>
        /// Order matters: the estimated flow is set first, then the reference flow is chosen, and
        /// finally the migration fill-in runs, which may override the reference.
        /// </summary>
        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);
            SetEstimatedFlow(context);
            SetReferenceFlow();

            SetMigratedPumpingStationMissingData();
        }

        #endregion

        #region Client

        /// <summary>
        /// Removes the section with Id 1 and replaces it with a pumping station section at position
        /// 0, filled by PopulateClientMainSection.
        /// </summary>
        public override void PopulateClientMainChart(ClientCompositionContext context, EntityDetails details)
        {
            var generalFlowSection = details.Sections.FirstOrDefault(x => x.Id == 1);
            details.Sections.Remove(generalFlowSection);

            var section = details.CreateNewSection(EntitiesResources.PumpingStation, 0);
            PopulateClientMainSection(context, section, details);
        }

        protected override void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
        {
            base.PopulateClientEntityDetails(context, details);

            this.PopulateMainChart(context, details);
        }

        void PopulateMainChart(ClientCompositionContext context, EntityDetails details)
        {
            // Fills the first section after the base class has populated the details.
            var section = details.Sections[0];
            if (section != null)
            {
                this.PopulateClientMainSection(context, section, details);
            }
        }

        /// <summary>
        /// Lays out a horizontal row with a small panel listing the pumps and a medium chart. The
        /// chart gets a flow group, then one group per pump, then the level groups.
        /// </summary>
        private void PopulateClientMainSection(ClientCompositionContext context, EntityDetailsSection section, EntityDetails details)
        {
            var row = section.CreateStackPanel().WithHorizontalDirection().WithScroll(false);

            var panel = row.AddPanel(WidgetDisplayConfigurationSize.FixedSmall);
            panel.CreateEntitiesWidget(this, Pumps?.Select(p => p as Pump));

            details.MainChart = row.AddPanel(WidgetDisplayConfigurationSize.Medium).WithFill().CreateChart();

            var flowGroup = details.MainChart.GetOrCreateGroup(context.QuantityService.GetQuantity(StandardQuantities.Flow));

            // The reference flow is plotted as hourly averages.
            flowGroup.CreateScalarTimeSeries(FlowTimeSeries)
                .SetAggregationFunction(AggregationFunction.Avg)
                .SetAggregationPeriod(TimeSpan.FromHours(1));

            // Each model flow series is added twice, once in model style and once in forecast
            // style.
            flowGroup
                .AddTimeSeries(ModelFlowTimeSeries, dataStyle: ChartDataStyleType.Model)
                .AddTimeSeries(ModelFlowTimeSeries, dataStyle: ChartDataStyleType.Forecast)
                .AddTimeSeries(ReferencedModelFlowTimeSeries, dataStyle: ChartDataStyleType.Model)
                .AddTimeSeries(ReferencedModelFlowTimeSeries, dataStyle: ChartDataStyleType.Forecast);

            this.PopulateClientEntityPumpsChart(details.MainChart);
            this.PopulateClientEntityLevelsChart(details.MainChart);
        }

        /// <summary>
        /// Adds one group per pump, ordered by name, showing its run series as a step area. Fault
        /// and out-of-order series are added when present and extended to their last value.
        /// </summary>
        void PopulateClientEntityPumpsChart(Chart mainChart)
        {
            if (AssociatedPumps != null)
            {
                foreach (var pump in AssociatedPumps.OrderBy(p => p.Name))
                {
                    var pumpGroup = mainChart.CreateGroup(pump.Name)
                        .AddTimeSeries(pump.RunTimeSeries, ChartDataStyleType.Measure, ChartSerieType.StepArea)
                        ;

                    if (pump.FaultTimeSeries != null)
                    {
                        var serie = pumpGroup.CreateScalarTimeSeries(pump.FaultTimeSeries, ChartDataStyleType.Measure, ChartSerieType.StepArea);
                        serie?.ExtendLastValue();
                    }
                    if (pump.OutOfOrderTimeSeries != null)
                    {
                        var serie = pumpGroup.CreateScalarTimeSeries(pump.OutOfOrderTimeSeries, ChartDataStyleType.Measure, ChartSerieType.StepArea);
                        serie?.ExtendLastValue();
                    }
                }
            }
        }

        private void PopulateClientEntityLevelsChart(Chart mainChart)
        {
            PopulateClientEntityLevelsGroup(mainChart);
            PopulateClientStreamLevelsGroup(mainChart);
        }

        private void PopulateClientEntityLevelsGroup(Chart mainChart)
        {
            // Any low or high level, given either as a series or as a fixed value, or a wet-well
            // series, makes the level group worth drawing.
            bool hasLevels = (LowLevelTimeSeries as PumpingStationTimeSeriesLevel)?.LevelTimeSeries != null ||
                (HighLevelTimeSeries as PumpingStationTimeSeriesLevel)?.LevelTimeSeries != null ||
                (LowLevelTimeSeries as PumpingStationFixedValueLevel)?.LevelValue.HasValue == true ||
                (HighLevelTimeSeries as PumpingStationFixedValueLevel)?.LevelValue.HasValue == true ||
                WetWellLevelTimeSeries != null;

            if (!hasLevels && !LevelMeters.Any())
            {
                return;
            }

            var levelGroup = mainChart.CreateGroup();

            if (hasLevels)
            {
                var lowFiltered = (LowLevelTimeSeries as PumpingStationTimeSeriesLevel)?.LevelTimeSeries;
                var highFiltered = (HighLevelTimeSeries as PumpingStationTimeSeriesLevel)?.LevelTimeSeries;

                var lowConstant = (LowLevelTimeSeries as PumpingStationFixedValueLevel)?.LevelValue;
                var highConstant = (HighLevelTimeSeries as PumpingStationFixedValueLevel)?.LevelValue;

                // A fixed level is drawn as a horizontal line annotation; otherwise the level
                // series is added.
                if (lowConstant != null)
                {
                    levelGroup.AddLineAnnotation(lowConstant.Value, EntitiesResources.LowLevelTimeSeries);
                }
                else
                {
                    levelGroup.AddTimeSeries(lowFiltered);
                }

                if (highConstant != null)
                {
                    levelGroup.AddLineAnnotation(highConstant.Value, EntitiesResources.HighLevelTimeSeries);
                }
                else
                {
                    levelGroup.AddTimeSeries(highFiltered);
                }

                if(WetWellLevelTimeSeries != null)
                {
                    levelGroup.AddTimeSeries(WetWellLevelTimeSeries);
                }
            }


            // Adds each non-null level meter's level series to the same group.
            if (LevelMeters.SelectNonNull() is var meters && meters != null)
            {
                foreach (var level in meters)
                {
                    levelGroup.AddTimeSeries(level.LevelTimeSeries);
                }
            }
        }

        /// <summary>
        /// Draws downstream and upstream levels plus each level meter's height series in a separate
        /// group. The group is created only if at least one of these exists.
        /// </summary>
        private void PopulateClientStreamLevelsGroup(Chart mainChart)
        {
            bool hasDownstreamTimeSeries = DownstreamLevelTimeSeries != null;
            bool hasUpstreamTimeSeries = UpstreamLevelTimeSeries != null;
            if (hasDownstreamTimeSeries || hasUpstreamTimeSeries || LevelMeters.Any())
            {
                var levelGroup = mainChart.CreateGroup();

                if (hasDownstreamTimeSeries)
                {
                    levelGroup.AddTimeSeries(DownstreamLevelTimeSeries);
                }

                if (hasUpstreamTimeSeries)
                {
                    levelGroup.AddTimeSeries(UpstreamLevelTimeSeries);
                }

                LevelMeters?.Where(l => l.HeightTimeSeries != null)
                    .ForEach(l =>
                    {
                        levelGroup.AddTimeSeries(l.HeightTimeSeries);
                    });
            }
        }
        #endregion

        /// <summary>
        /// Returns null when no hierarchy service is registered or no enclosing RainArea is found.
        /// </summary>
        private ScalarTimeSeries GetRainfallTimeSeries()
        {            
            var hierarchyService = ServiceProvider.GetServiceOrNull<IHierarchyService>();
            if (hierarchyService == null)
            {
                return null;
            }

            RainArea rainArea = GetRainArea(hierarchyService);
            if (rainArea == null)
            {
                return null;
            }

            return rainArea.GetRawRainTimeSeries();
        }

        /// <summary>
        /// Looks up this entity's node in the UDEntityHierarchy definition, then returns the entity
        /// of the nearest RainArea ancestor, or null at either missing step.
        /// </summary>
        private RainArea GetRainArea(IHierarchyService hierarchyService)
        {
            HierarchyDefinition definition = hierarchyService.GetDefinition(UDHierarchyDefinitions.UDEntityHierarchy);
            HierarchyNodeView nodeView = hierarchyService.GetNode(definition, Id);
            if (nodeView == null)
            {
                return null;
            }
            HierarchyNodeView parentSoc = nodeView.FindParent<RainArea>();
            if (parentSoc == null)
            {
                return null;
            }
            return ((parentSoc.Node as EntityHierarchyNode).Entity as RainArea);
        }
    }
}
