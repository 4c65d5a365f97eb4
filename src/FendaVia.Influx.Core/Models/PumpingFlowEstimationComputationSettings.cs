/*
 * Holds the persisted, data-contract-serialized settings for a pumping flow estimation
 * computation, with a scheduler and two scalar time series: one for execution faults and one for
 * performance. The constructor builds a daily, enabled schedule and creates both series
 * references. The public series properties read and write through those references, so the
 * references are what get serialized and persisted. SaveModelFaultTimeSeries records a fault flag
 * at a given time. Saving the entity creates the embedded fault series and the performance series
 * under the entity's Name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Shared;
using Lordetro.Em2s.Application.Configuration.Abstractions;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Entities.Models
{
    [DataContract(Namespace = "http://schemas.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PumpingFlowEstimationComputationSettings))]
    public class PumpingFlowEstimationComputationSettings : InfluxSettingsEntity, IPerformanceModel
    {
        public PumpingFlowEstimationComputationSettings()
        {
            // Default schedule runs once per day and is enabled; callers can replace it, but it is
            // Required for validation.
            InfluxScheduler = new InfluxSchedulerConfiguration
            {
                Period = new PeriodSpan(1, PeriodSpanUnit.Day),
                Enable = true
            };

            ExecutionFaultTimeSeriesReference = new ScalarTimeSeriesReference(true);
            PerformanceTimeSeriesReference = new ScalarTimeSeriesReference(true);

            // Giving the fault series a ModelScalarDataSource lets SaveModelFaultTimeSeries write
            // samples through Source.
            var executionFaultTimeSeries = new ScalarTimeSeries();
            {
                executionFaultTimeSeries.Source = new ModelScalarDataSource();
            }

            ExecutionFaultTimeSeries = executionFaultTimeSeries;

            // Passes null for the name here; OnSaveInfluxEntity calls this again with the entity's
            // Name.
            ConfigurationApplicationExtensions.CreatePerformanceTimeSeries(PerformanceTimeSeriesReference, null);
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Scheduler))]
        [Required]
        public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RunImmediatelyAfterStartup))]
        public bool RunImmediatelyAfterStartup { get; set; }

        /// <summary>
        /// Reads and writes the reference's Instance, so it relies on the constructor having set
        /// ExecutionFaultTimeSeriesReference.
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
        /// Serialized under the public property's name, so the contract shows
        /// ExecutionFaultTimeSeries while the stored value is the reference.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = nameof(ExecutionFaultTimeSeries))]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.ExecutionFaultTimeSeries))]
        [Required]
        protected ScalarTimeSeriesReference ExecutionFaultTimeSeriesReference { get; set; }

        [ConfigurationPersistable]
        [DataMember(Name = nameof(PerformanceTimeSeries))]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.PerformanceTimeSeries))]
        [Required]
        protected ScalarTimeSeriesReference PerformanceTimeSeriesReference { get; set; }

        /// <summary>
        /// Does nothing when there is no fault series. Otherwise it stores 1.0 for a fault and 0.0
        /// for none, e.g. fault=true at 10:00 stores 1.0 at 10:00. The dispatcher is disposed once
        /// the compute is appended.
        /// </summary>
        public void SaveModelFaultTimeSeries(DateTime time, bool fault, IComputeDispatcherFactory computeDispatcherFactory)
        {
            if (ExecutionFaultTimeSeries != null)
            {
                using (var dispatcher = computeDispatcherFactory.Create(Name))
                {
                    var newSample = InfluxDataSampleHelper.CreateRaw(time, fault ? 1.0 : 0.0, isValid: true);
                    ExecutionFaultTimeSeries.Source.SaveDataSample(newSample);
                    // The same time is passed as both start and end, so the observed range covers
                    // just the one saved sample.
                    dispatcher.AppendObservedCompute(time, time, ExecutionFaultTimeSeries);
                }
            }
        }

        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            // Only the fault reference is checked for null here; each error is added to the
            // context.
            this.CheckEntityReferenceIsNotNull(ExecutionFaultTimeSeriesReference)
                .ForEach(error => context.AddError(error));
        }

        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);

            // Passing createTimeSeries: true makes sure the embedded fault series exists whenever
            // the entity is saved.
            ConfigurationApplicationExtensions.CreateOrDeleteEmbeddedTimeSeries(ExecutionFaultTimeSeriesReference, SystemResourcesUI.ExecutionFaultTimeSeries, createTimeSeries: true);

            ConfigurationApplicationExtensions.CreatePerformanceTimeSeries(PerformanceTimeSeriesReference, Name);
        }
    }
}
