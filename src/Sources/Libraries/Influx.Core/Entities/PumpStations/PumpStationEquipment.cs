/*
 * Abstract base for a group of runnable pumps. It stores a persisted location and two series:
 * communication failure, and major faults tagged with the Boolean standard quantity. Each series
 * sits in a ScalarTimeSeriesReference that the constructor creates. Public wrapper properties read
 * and write each reference's Instance, while the private references are the members that get
 * serialized and persisted. Derived types must supply the flow, model flow, upstream and
 * downstream level series, the pump list and the main-chart population.
 */
using System.Collections.Generic;


using Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Water.Entities;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;

namespace FendaVia.Influx.Entities
{
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(PumpStationEquipment))]
    [DataContract(Name = nameof(PumpStationEquipment), Namespace = NamespaceConstant.Value)]
    public abstract class PumpStationEquipment : RunableEquipmentGroup<Pump>
    {
        public PumpStationEquipment()
        {
            // Both references are built here so the wrappers can dereference them on a newly
            // constructed instance.
            this.CommunicationFailureTimeSeriesReference = new ScalarTimeSeriesReference(true);
            this.HasMajorFaultsTimeSeriesReference = new ScalarTimeSeriesReference(true);
        }

        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Location))]
        [ConfigurationPersistable]
        [DataMember(Name = nameof(EntitiesResources.Location))]
        public Location Location { get; set; }

        /// <summary>
        /// Goes through the reference, so reading or writing needs the reference to be set.
        /// </summary>
        public ScalarTimeSeries HasMajorFaultsTimeSeries
        {
            get => this.HasMajorFaultsTimeSeriesReference.Instance;
            set => this.HasMajorFaultsTimeSeriesReference.Instance = value;
        }

        public ScalarTimeSeries CommunicationFailureTimeSeries
        {
            get => this.CommunicationFailureTimeSeriesReference.Instance;
            set => this.CommunicationFailureTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Private but serialized and persisted, so this reference, not the public wrapper, is what
        /// gets stored.
        /// </summary>
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.CommunicationFailureTimeSeries))]
        [DataMember(Name = nameof(EntitiesResources.CommunicationFailureTimeSeries))]
        [ConfigurationPersistable]
        private ScalarTimeSeriesReference CommunicationFailureTimeSeriesReference { get; set; }

        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.HasMajorFaultsTimeSeries))]
        [DataMember(Name = nameof(EntitiesResources.HasMajorFaultsTimeSeries))]
        [ConfigurationPersistable]
        [StandardInfluxQuantity(StandardQuantities.Boolean)]
        private ScalarTimeSeriesReference HasMajorFaultsTimeSeriesReference { get; set; }

        public abstract ScalarTimeSeries FlowTimeSeries
        {
            get;
            set;
        }

        public abstract IReadOnlyList<IPump> Pumps { get; }

        public abstract ScalarTimeSeries ModelFlowTimeSeries
        {
            get;
            set;
        }

        public abstract ScalarTimeSeries UpstreamLevelTimeSeries
        {
            get;
            set;
        }

        public abstract ScalarTimeSeries DownstreamLevelTimeSeries
        {
            get;
            set;
        }

        /// <summary>
        /// Derived types add their own series to the client's main chart for the entity details.
        /// </summary>
        public abstract void PopulateClientMainChart(ClientCompositionContext context, EntityDetails details);
    }
}
