using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// An infrastructure entity which performs an action (such a pumping, aeration, etc.)
    /// </summary>
    [DataContract(Name = "Equipment", Namespace = Namespaces.Influx)]
    public abstract class Equipment : PlantEntity, IInstantDisplayValidity, Lordetro.Em2s.Application.Entities.IEquipment, ILocalizableEntity
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected Equipment()
        {
            // No flag here, unlike the fault reference: this series is optional and can be taken
            // from the station when the simulation initializes.
            CommunicationFailureTimeSeriesReference = new ScalarTimeSeriesReference();
            FaultTimeSeriesReference = new ScalarTimeSeriesReference(true);
            InstantDisplayValidity = new InstantDisplayValidity();
        }

        /// <summary>
        /// Data exchange pattern name
        /// </summary>
        [DataMember]
        [ConfigurationPersistable()]
        [LocalizableDisplayName(typeof(EntitiesResources), "DataExchangePattern")]
        public string DataExchangePattern { get; set; }

        /// <summary>
        /// Get or set fault time series
        /// </summary>
        public ScalarTimeSeries FaultTimeSeries
        {
            get { return FaultTimeSeriesReference.Instance; }
            set { FaultTimeSeriesReference.Instance = value; }
        }

        /// <summary>
        /// Communication failure time series
        /// The communication failure Boolean TS is not mandatory and could be configured at site level
        /// </summary>
        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries CommunicationFailureTimeSeries
        {
            get { return CommunicationFailureTimeSeriesReference.Instance; }
            set { CommunicationFailureTimeSeriesReference.Instance = value; }
        }

        /// <summary>
        /// Location of this equipment
        /// </summary>
        [ConfigurationPersistable()]
        [DataMember(Name = "Location")]
        [LocalizableDisplayName(typeof(EntitiesResources), "Location")]
        public new Location Location { get; set; }

        /// <summary>
        /// Display validity for a given datetime
        /// </summary>
        [DataMember]
        [ConfigurationPersistable()]
        [LocalizableDisplayName(typeof(EntitiesResources), "InstantDisplayValidity")]
        public InstantDisplayValidity InstantDisplayValidity { get; set; }

        /// <summary>
        /// Get or set fault time series
        /// </summary>
        [DataMember(Name = "FaultTimeSeries")]
        [ConfigurationPersistable()]
        [LocalizableDisplayName(typeof(EntitiesResources), "FaultTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.Fault)]
        protected ScalarTimeSeriesReference FaultTimeSeriesReference { get; set; }

        /// <summary>
        /// Backing field of <see cref="CommunicationFailureTimeSeries"/>
        /// </summary>
        [DataMember(Name = "CommunicationFailureTimeSeries")]
        [LocalizableDisplayName(typeof(EntitiesResources), "CommunicationFailureTimeSeries")]
        [ConfigurationPersistable()]
        private ScalarTimeSeriesReference CommunicationFailureTimeSeriesReference { get; set; }

        /// <summary>
        /// Whether the entity has recent data at a given datetime
        /// </summary>
        bool IInstantDisplayValidity.HasRecentData(DateTime time)
        {
            // With no InstantDisplayValidity configured, the entity always counts as having recent
            // data; otherwise the virtual HasRecentData decides.
            return InstantDisplayValidity == null || HasRecentData(time);
        }

        /// <summary>
        /// Whether the entity has recent data at a given datetime
        /// </summary>
        public virtual bool HasRecentData(DateTime time)
        {
            // The base class never reports stale data; derived equipment overrides this.
            return true;
        }

        /// <summary>
        /// Adds the equipment fault time series to the fault validator of the given time series
        /// </summary>
        protected void AddFaultToTimeSeriesValidator(ScalarTimeSeries timeSeries)
        {
            // Nothing happens when the equipment has no fault series, or when the target series is
            // null or has no source.
            if (FaultTimeSeries != null && timeSeries != null && timeSeries.Source != null)
            {
                // Takes the first indicator, across all fault validators, that already uses this
                // fault series or has none, so an existing link is never duplicated.
                var faultIndicator = timeSeries.Validators
                    .OfType<ScalarFaultValidator>()
                    .SelectMany(v => v.FaultIndicators)
                    .FirstOrDefault(v => 
                        v.TimeSeries == FaultTimeSeries || v.TimeSeries == null);
                
                // A fault indicator without time series is completed with the equipment fault
                if (faultIndicator != null && faultIndicator.TimeSeries == null)
                {
                    faultIndicator.TimeSeries = FaultTimeSeries;
                } 
                else if (faultIndicator == null)
                {
                    // No matching indicator: a new validator is added that marks samples invalid
                    // while the fault series equals 1. When the series is already linked, nothing
                    // changes.
                    faultIndicator = new FaultIndicator
                    {
                        TimeSeries = FaultTimeSeries,
                        ValidityResult = ValidityResult.Invalid,
                        Value = 1d
                    };

                    var faultValidator = new ScalarFaultValidator();
                    faultValidator.FaultIndicators.Add(faultIndicator);
                    timeSeries.Validators.Add(faultValidator);
                }
            }
        }
        
        /// <summary>
        /// OnInitializeSimulation
        /// </summary>
        protected override void OnInitializeSimulation(SimulationInitializationContext context)
        {
            base.OnInitializeSimulation(context);

            // The communication failure time series of the station applies to the equipment
            Station station = context.EntityStore.FindAncestor<Station>(this);
            // Station is null when there is no Station ancestor. When the station has a series, it
            // replaces any series configured on the equipment itself.
            if (station?.CommunicationFailureTimeSeries != null)
            {
                CommunicationFailureTimeSeriesReference.Instance = station.CommunicationFailureTimeSeries; 
            }
        }
    }
}
