/*
 * Gives a data connector its InfluxScheduler settings and two time series, one for execution
 * faults and one for performance. The public ExecutionFaultTimeSeries and PerformanceTimeSeries
 * properties only read and write the Instance of the protected references. It is the references
 * that are serialized and persisted, under the public properties' names.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Connectors;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx
{
    /// <summary>
    /// Base of the Influx data connectors: scheduled by the Influx scheduler (the platform's scheduler is hidden) and,
    /// like the Influx tasks, recording their execution faults and execution times in embedded time series.
    /// </summary>
    [DataContract(Name = "InfluxDataConnector", Namespace = Consts.DataContractNamespace)]
    public abstract class InfluxDataConnector : DataConnector, IInfluxConnector
    {
        protected InfluxDataConnector()
        {
            InfluxScheduler = new InfluxSchedulerConfiguration();
            // The references are created before ExecutionFaultTimeSeries is set below, because its
            // setter writes into ExecutionFaultTimeSeriesReference.Instance.
            ExecutionFaultTimeSeriesReference = new ScalarTimeSeriesReference(true);
            PerformanceTimeSeriesReference = new ScalarTimeSeriesReference(true);
            ExecutionFaultTimeSeries = new ScalarTimeSeries
            {
                Name = SystemResourcesUI.ExecutionFaultTimeSeries,
                Source = new FendaVia.Influx.TimeSeries.ModelScalarDataSource()
            };
            // The reference itself makes the performance series, while the fault series is built
            // above with its name and source.
            PerformanceTimeSeriesReference.CreatePerformanceTimeSeries(null);
        }

        /// <summary>
        /// Gets or sets when the connector acquires.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Scheduler))]
        [Required]
        public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

        /// <summary>
        /// Not a data member: its value is saved only through the reference it wraps.
        /// </summary>
        public ScalarTimeSeries ExecutionFaultTimeSeries
        {
            get => ExecutionFaultTimeSeriesReference.Instance;
            set => ExecutionFaultTimeSeriesReference.Instance = value;
        }

        public ScalarTimeSeries PerformanceTimeSeries
        {
            get => PerformanceTimeSeriesReference.Instance;
            set => PerformanceTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Named after the public property, so the serialized member keeps that name while the
        /// wrapper itself is not a data member.
        /// </summary>
        [DataMember(Name = nameof(ExecutionFaultTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.ExecutionFaultTimeSeries))]
        protected ScalarTimeSeriesReference ExecutionFaultTimeSeriesReference { get; set; }

        [DataMember(Name = nameof(PerformanceTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.PerformanceTimeSeries))]
        protected ScalarTimeSeriesReference PerformanceTimeSeriesReference { get; set; }
    }
}
