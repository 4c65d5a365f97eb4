/*
 * Configures and schedules a steady-flow computation built from three SteadyFlowInput groups
 * (rain, flow and temperature), plus coefficients, a rain threshold, a fallback and bounds. Each
 * scheduled execution goes through TaskExecutionHelper, which calls ExecuteTask. ExecuteTask
 * rounds the current time with the scheduler period and hands the model to a SteadyFlowRun. On
 * save, FillParameters keeps one child time series per input parameter, identified by a key for
 * the input group plus the parameter's Duration. Existing series are reused, missing ones are
 * created and any left over are deleted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Connectors.Em2sWebApi;
using FendaVia.Em2s.Diagnostics;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.SteadyFlowStatistic))]
    public class SteadyFlowModel : Model, IScheduledTask
    {
        /// <summary>
        /// Each value is stored in a generated series' SteadyFlowSource.Key. If one changes, series
        /// saved under the old value no longer match, so the next save creates new series and
        /// deletes the old ones.
        /// </summary>
        const string RainKey = "Rain";
        const string FlowKey = "Flow";
        const string TemperatureKey = "Temperature";

        public static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        public SteadyFlowModel()
        {
            InfluxScheduler = new InfluxSchedulerConfiguration();
            LastRainPeriodTimeSeriesReference = new ScalarTimeSeriesReference(true);
            OutputFlowTimeSeriesReference = new ScalarTimeSeriesReference(true);
            RainInput = new SteadyFlowInput();
            FlowInput = new SteadyFlowInput();
            TemperatureInput = new SteadyFlowInput();
            DailyRainThreshold = 0.6;
            Fallback = 0.2;
            Bounds = new ConfigurationConditionBetween() { Minimum = 0, Maximum = 10 };
            // Both output series start with a ModelScalarDataSource, unlike the per-parameter
            // series, which FillParameters gives a SteadyFlowSource.
            OutputFlowTimeSeries = new ScalarTimeSeries() { Source = new ModelScalarDataSource() };
            LastRainPeriodTimeSeries = new ScalarTimeSeries() { Source = new ModelScalarDataSource() };
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Scheduler))]
        [Required]
        public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

        [DataMember(Name = nameof(Fallback))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Fallback))]
        public double Fallback { get; set; }
        [DataMember(Name = nameof(Bounds))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Bounds))]
        public ConfigurationConditionBetween Bounds { get; set; }

        [DataMember(Name = nameof(RainInput))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Rain))]
        public SteadyFlowInput RainInput { get; set; }
        [DataMember(Name = nameof(FlowInput))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Flow))]
        public SteadyFlowInput FlowInput { get; set; }
        [DataMember(Name = nameof(TemperatureInput))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Temperature))]
        public SteadyFlowInput TemperatureInput { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.InterceptCoeff))]
        public double InterceptCoeff { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.DryWeatherCoeff))]
        public double DryWeatherCoeff { get; set; }
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.DailyRainThreshold))]
        public double DailyRainThreshold { get; set; }

        public ScalarTimeSeries OutputFlowTimeSeries
        {
            get { return OutputFlowTimeSeriesReference.Instance; }
            set { OutputFlowTimeSeriesReference.Instance = value; }
        }

        [DataMember(Name = nameof(OutputFlowTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.SteadyFlow))]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        private ScalarTimeSeriesReference OutputFlowTimeSeriesReference { get; set; }

        public ScalarTimeSeries LastRainPeriodTimeSeries
        {
            get { return LastRainPeriodTimeSeriesReference.Instance; }
            set { LastRainPeriodTimeSeriesReference.Instance = value; }
        }

        [DataMember(Name = nameof(LastRainPeriodTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.LastRainPeriodTimeSeriesReference))]
        [StandardInfluxQuantity(StandardQuantities.Duration)]
        private ScalarTimeSeriesReference LastRainPeriodTimeSeriesReference { get; set; }

        #region Execution

        public void Execute(IInfluxTaskExecutionContext context)
        {
            // The lambda ignores its own argument and passes the outer context to ExecuteTask.
            TaskExecutionHelper.ExecuteModelAndSaveExecutionAndFaultTimeSeries(this, context, c => ExecuteTask(context));
        }

        public void ExecuteTask(IInfluxTaskExecutionContext context)
        {
            // The run time is the current time passed through DateTimeHelper.Round with the
            // scheduler period, so InfluxScheduler.Period must be set.
            DateTime time = DateTimeHelper.Round(context.CurrentTime, this.InfluxScheduler.Period.TimeSpan);
            // SteadyFlowRun gets this model, the cancellation token, the rounded time and the
            // dispatcher factory; progress goes only to Run.
            var run = new SteadyFlowRun(this, context.CancellationToken, time, context.ComputeDispatcherFactory);
            run.Run(context.Progress);
        }
        #endregion

        #region Entity Hierarchy

        public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore)
        {
            // A new empty list on each call, so no output series are listed through this method.
            return new List<ITimeSeriesBase>();
        }

        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            // The base save runs first, then parameter output series are matched, created or
            // deleted.
            base.OnSaveInfluxEntity(context);
            FillParameters(context);
        }

        #endregion

        #region Private methods

        private void FillParameters(IInfluxEntitySaveChangesContext context)
        {
            // Only children whose source is a SteadyFlowSource take part; other children are left
            // alone. ToList gives a working copy from which kept series are removed, so whatever
            // remains at the end is deleted.
            var series = context.GetChildren<ScalarTimeSeries>(this.Id).Where(e => e.Source != null && e.Source is SteadyFlowSource).ToList();

            #region rain

            foreach (var parameter in RainInput.Parameters)
            {
                // SingleOrDefault throws if two remaining series share this key and duration. If
                // two rain parameters have the same Duration, the first takes the existing series
                // and removes it from the list, so the second gets a newly created one.
                var matchingSerie = series.SingleOrDefault(e => ((SteadyFlowSource)e.Source).Key == RainKey && ((SteadyFlowSource)e.Source).Timespan == parameter.Duration);
                if (matchingSerie == null) { matchingSerie = CreateTimeSeries(context.Repository, parameter.Duration, RainKey, EntitiesResources.Rain); }
                parameter.OutputTimeSeries = matchingSerie;
                series.RemoveAll(e => e.Id == matchingSerie.Id);
            }

            #endregion
            #region Flow

            // Same matching as for rain, with FlowKey and the flow display name; temperature below
            // follows the same pattern.
            foreach (var parameter in FlowInput.Parameters)
            {
                var matchingSerie = series.SingleOrDefault(e => ((SteadyFlowSource)e.Source).Key == FlowKey && ((SteadyFlowSource)e.Source).Timespan == parameter.Duration);
                if (matchingSerie == null) { matchingSerie = CreateTimeSeries(context.Repository, parameter.Duration, FlowKey, EntitiesResources.FlowInput); }
                parameter.OutputTimeSeries = matchingSerie;
                series.RemoveAll(e => e.Id == matchingSerie.Id);
            }

            #endregion
            #region Temperature

            foreach (var parameter in TemperatureInput.Parameters)
            {
                var matchingSerie = series.SingleOrDefault(e => ((SteadyFlowSource)e.Source).Key == TemperatureKey && ((SteadyFlowSource)e.Source).Timespan == parameter.Duration);
                if (matchingSerie == null) { matchingSerie = CreateTimeSeries(context.Repository, parameter.Duration, TemperatureKey, EntitiesResources.TemperatureInput); }
                parameter.OutputTimeSeries = matchingSerie;
                series.RemoveAll(e => e.Id == matchingSerie.Id);
            }

            #endregion
            // What remains belongs to no current parameter, for example after a parameter was
            // removed or its Duration changed, and is deleted from the repository.
            foreach (var serieToDelete in series)
            {
                context.Repository.Delete(serieToDelete);
            }
        }

        private ScalarTimeSeries CreateTimeSeries(IConfigurationRepository repository, TimeSpan duration, string key, string displayName)
        {
            // The c format writes the duration as [d.]hh:mm:ss, so a one-hour parameter gives
            // "<display name> - 01:00:00" and a 1.5-day one "<display name> - 1.12:00:00".
            var name = string.Format("{0} - {1:c}", displayName, duration);
            var serie = new ScalarTimeSeries()
            {
                Name = name,
                Source = new SteadyFlowSource() { Key = key, Timespan = duration },
                Parent = this
            };
            // The new series is added with this model as Parent, and its SteadyFlowSource carries
            // the key and duration that the matching in FillParameters reads on later saves.
            repository.Add(serie);
            return serie;
        }

        #endregion
    }
}
