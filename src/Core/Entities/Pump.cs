using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Client;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Represents a pump.
    /// </summary>
    [DataContract(Name = "Pump", Namespace = "http://schemas.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Pump))]
    public abstract class Pump : RunableEquipment, Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Water.Entities.IPump
    {
        //--------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="Pump"/> class.
        /// </summary>
        //--------------------------------------------------------------------
        protected Pump()
        {
            // The reference is created here so the FlowTimeSeries accessors always have a
            // reference to read and write through. The reference, not the series, is the
            // serialized and persisted member.
            FlowTimeSeriesReference = new ScalarTimeSeriesReference(true);
        }

        #region IPump Membres

        /// <summary>
        /// Gets or sets the flow time series instance of the entity.
        /// </summary>
        /// <value>The flow time series instance of the entity.</value>
        //--------------------------------------------------------------------
        public FendaVia.Em2s.TimeSeries.ScalarTimeSeries FlowTimeSeries
        //--------------------------------------------------------------------
        {
            // Reading and writing go through the reference, so assigning a new series replaces
            // what the reference holds.
            get { return FlowTimeSeriesReference.Instance; }
            set { FlowTimeSeriesReference.Instance = value; }
        }

        /// <summary>
        /// Gets the status time series instance of the entity.
        /// </summary>
        /// <value>
        /// The status time series instance of the entity.
        /// </value>
        //--------------------------------------------------------------------
        public FendaVia.Em2s.TimeSeries.ScalarTimeSeries StatusTimeSeries
        //--------------------------------------------------------------------
        {
            get
            {
                // The IPump status is the inherited run series itself, not a separate series, so
                // both names always give the same data.
                return RunTimeSeries;
            }
        }

        /// <summary>
        /// Gets the availability time series instance of the entity.
        /// </summary>
        /// <value>The availability time series instance of the entity.</value>
        //--------------------------------------------------------------------
        public FendaVia.Em2s.TimeSeries.ScalarTimeSeries InServiceTimeSeries
        //--------------------------------------------------------------------
        {
            get
            {
                // The IPump in-service view maps to the inherited availability series.
                return AvailabilityTimeSeries;
            }
        }

        /// <summary>
        /// Gets the fault time series instance of the entity.
        /// </summary>
        /// <value>The fault time series instance of the entity.</value>
        //--------------------------------------------------------------------
        public FendaVia.Em2s.TimeSeries.ScalarTimeSeries InFaultTimeSeries
        //--------------------------------------------------------------------
        {
            get
            {
                // The IPump fault view maps to the inherited fault series.
                return FaultTimeSeries;
            }
        }

        /// <summary>
        /// Gets or sets the nominal flow per unit time.
        /// </summary>
        /// <value>The nominal flow.</value>
        //--------------------------------------------------------------------
        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue(false)]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.NominalFlow))]
        public double NominalFlow { get; set; }

        /// <summary>
        /// Gets the maximum flow capacity of the pump.
        /// </summary>
        //--------------------------------------------------------------------
        public double MaxFlowCapacity => NominalFlow;

        #endregion

        #region EntityBase Membres

        /// <summary>
        /// Gets or sets the flow time series.
        /// </summary>
        /// <value>The flow time series.</value>
        //--------------------------------------------------------------------
        [DataMember(Name = "FlowTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.FlowTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        protected ScalarTimeSeriesReference FlowTimeSeriesReference { get; set; }

        //--------------------------------------------------------------------
        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        //--------------------------------------------------------------------
        {
            // The base save runs first, and only then is the availability series ensured.
            base.OnSaveInfluxEntity(context);

            // The series is created only when missing, so repeated saves keep an existing
            // availability series and its name. The name comes from the resources only on
            // creation.
            AvailabilityTimeSeriesReference.CreateTimeSeriesIfNotExists(
                (ts) => ts.Name = EntitiesResources.AvailabilityTimeSeries);
        }

        //--------------------------------------------------------------------
        protected override void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
        //--------------------------------------------------------------------
        {
            // Flow gets its own group because its unit differs from the boolean run and fault
            // states.
            details.MainChart
                .CreateGroup(EntitiesResources.Flow)
                .AddTimeSeries(FlowTimeSeries);

            // Run and fault share one group on a boolean axis, drawn as step areas so each state
            // holds its value until the next change.
            details.MainChart
                .CreateGroup()
                .SetVerticalAxisUnit(StandardQuantities.Boolean)
                .AddTimeSeries(RunTimeSeries, ChartDataStyleType.Measure, ChartSerieType.StepArea)
                .AddTimeSeries(FaultTimeSeries, ChartDataStyleType.Measure, ChartSerieType.StepArea);
        }
        #endregion
    }
}
