/*
 * Holds the persisted settings for steady-flow diagnostics: a daily enabled schedule, a startup
 * flag, and references to an execution-fault series, a performance series and a color scale. The
 * public series and color-scale properties read and write through those references, which are what
 * gets serialized under the public names. Construction seeds the references, saving rebuilds the
 * embedded series, and validation checks the fault reference and the color-scale range.
 * SaveModelFaultTimeSeries records one fault sample at a time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SteadyFlowDiagnosticSettings))]
    public class SteadyFlowDiagnosticSettings : InfluxSettingsEntity, IPerformanceModel
    {
        public SteadyFlowDiagnosticSettings()
        {
            // New settings default to an enabled scheduler with a one-day period.
            InfluxScheduler = new InfluxSchedulerConfiguration
            {
                Period = new PeriodSpan(1, PeriodSpanUnit.Days),
                Enable = true
            };
            ExecutionFaultTimeSeriesReference = new ScalarTimeSeriesReference(true);
            PerformanceTimeSeriesReference = new ScalarTimeSeriesReference(true);
            // This is assigned through ExecutionFaultTimeSeriesReference.Instance, so the
            // reference must be created before this line.
            ExecutionFaultTimeSeries = new ScalarTimeSeries
            {
                Name = SystemResourcesUI.ExecutionFaultTimeSeries,
                Source = new ModelScalarDataSource()
            };
            // It is called with null here, and OnSaveInfluxEntity calls it again with the entity
            // Name.
            PerformanceTimeSeriesReference.CreatePerformanceTimeSeries(null);
            ColorScaleReference = new EntityReference<ColorScale>();
        }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(
            typeof(SystemResources), nameof(SystemResources.Scheduler))]
        [Required]
        public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.RunImmediatelyAfterStartup))]
        public bool RunImmediatelyAfterStartup { get; set; }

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

        public ColorScale ColorScale
        {
            get => ColorScaleReference.Instance;
            set => ColorScaleReference.Instance = value;
        }

        [DataMember(Name = "ExecutionFaultTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.ExecutionFaultTimeSeries))]
        protected ScalarTimeSeriesReference ExecutionFaultTimeSeriesReference { get; set; }

        [ConfigurationPersistable]
        [DataMember(Name = "PerformanceTimeSeries")]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.PerformanceTimeSeries))]
        protected ScalarTimeSeriesReference PerformanceTimeSeriesReference { get; set; }

        [DataMember(Name = "ColorScale")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ValidDaysColorScale))]
        private EntityReference<ColorScale> ColorScaleReference { get; set; }

        public void SaveModelFaultTimeSeries(DateTime time, bool fault, IComputeDispatcherFactory computeDispatcherFactory)
        {
            // With no fault series, nothing is written and no dispatcher is created.
            if (ExecutionFaultTimeSeries != null)
            {
                using (var computeDispatcher = computeDispatcherFactory.Create(Name))
                {
                    // A fault is stored as 1 and no fault as 0, flagged valid. The observed
                    // compute covers only the single instant from time to time, and the dispatcher
                    // is disposed when the block ends.
                    var sample = InfluxDataSampleHelper.CreateRaw(time, fault ? 1d : 0d, true);
                    ExecutionFaultTimeSeries.Source.SaveDataSample(sample);
                    computeDispatcher.AppendObservedCompute(time, time, ExecutionFaultTimeSeries);
                }
            }
        }

        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);
            // Only the fault reference is checked here; the performance and color-scale references
            // are not.
            this.CheckEntityReferenceIsNotNull(ExecutionFaultTimeSeriesReference).ForEach(context.AddError);
        }
        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);
            // A null or empty scale is skipped. Otherwise the largest value must not exceed 1:
            // values 0.2 and 1.0 pass, while 0.5 and 1.3 give a max of 1.3 and an error.
            if (ColorScale != null && ColorScale.Values.Any())
            {
                var max = ColorScale.Values.Max(value => value.Value);
                if (max > 1)
                {
                    context.AddError(EntitiesResources.ColorScaleValuesGreaterThanOne);
                }
            }
        }
        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);
            // On save, the embedded fault series is created or deleted under its display name, and
            // the performance series is rebuilt with the current Name.
            ExecutionFaultTimeSeriesReference.CreateOrDeleteEmbeddedTimeSeries(SystemResourcesUI.ExecutionFaultTimeSeries, true);
            PerformanceTimeSeriesReference.CreatePerformanceTimeSeries(Name);
        }
    }
}
