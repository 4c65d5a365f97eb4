/*
 * Reduces every forecast of an input scalar time series to one value per forecast time with the
 * configured AggregationFunction and writes the results to its own output series. Execute builds
 * the aggregated sequence, saves it through the output series' source and appends it to a compute
 * dispatcher created under the model's name. AggregateForecastDataSamples walks the forecast times
 * in the requested range, can keep only the samples inside a window offset from each forecast
 * time, and emits a missing sample when aggregation yields nothing. OnValidate requires an active
 * window to have at least one non-zero bound, in the right order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;
using FendaVia.Em2s;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution.TasksManagement;

namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), "ForecastAggregationModel")]
    [SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
    public class ForecastAggregationModel : Model
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        public ForecastAggregationModel()
        {
            this.Enable = true;
            this.FilterOnComputeWindow = false;
            this.InputTimeSeriesReference = new ScalarTimeSeriesReference();

            // The output series is created here with a ModelScalarDataSource, so a new model
            // always has an output to write to, while the input reference starts empty.
            this.OutputTimeSeriesReference = new ScalarTimeSeriesReference(true)
            {
                Instance = new ScalarTimeSeries
                {
                    Name = EntitiesResources.OutputTimeSeries,
                    Source = new ModelScalarDataSource()
                }
            };
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Enable")]
        public bool Enable { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "FilterOnComputeWindow")]
        public bool FilterOnComputeWindow { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Aggregation")]
        public AggregationFunction AggregationFunction { get; set; }

        // Données mesurées
        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries InputTimeSeries
        {
            get { return this.InputTimeSeriesReference.Instance; }
            set { this.InputTimeSeriesReference.Instance = value; }
        }

        public ScalarTimeSeries OutputTimeSeries
        {
            get { return this.OutputTimeSeriesReference.Instance; }
            set { this.OutputTimeSeriesReference.Instance = value; }
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "StartPeriod")]
        public TimeSpan StartPeriod { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "EndPeriod")]
        public TimeSpan EndPeriod { get; set; }

        [DataMember(Name = "OutputTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "OutputTimeSeries")]
        ScalarTimeSeriesReference OutputTimeSeriesReference { get; set; }

        [DataMember(Name = "InputTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "InputTimeSeries")]
        ScalarTimeSeriesReference InputTimeSeriesReference { get; set; }

        public void Execute(IInfluxTaskExecutionContext context, TaskProgress task, DateTime startTime, DateTime endTime)
        {
            // The sequence is lazy: aggregation, progress reports and cancellation checks run only
            // when the calls inside the using block below enumerate it.
            var dataSamples = this.AggregateForecastDataSamples(startTime, endTime, task, context.CancellationToken);

            using (var computeDispatcher = context.ComputeDispatcherFactory.Create(this.Name))
            {
                // The samples are saved through the output source first, then handed to the
                // dispatcher for the same output series.
                this.OutputTimeSeries.Source.SaveDataSamples(dataSamples, DateTimeHelper.UtcMaxValue.RoundToSeconds());
                computeDispatcher.AppendObservedCompute(dataSamples, this.OutputTimeSeries);
            }
        }

        public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore)
        {
            // Returns a new empty list on every call and does not use entityStore.
            return new List<ITimeSeriesBase>();
        }

        internal virtual IEnumerable<DataSample<double>> AggregateForecastDataSamples(DateTime startTime, DateTime endTime, TaskProgress task, CancellationToken cancellationToken = default(CancellationToken))
        {
            double progress = 0;
            var dates = InputTimeSeries.GetAllForecastTimes(startTime, endTime);

            foreach (var date in dates)
            {
                // Checked once per forecast time, so cancellation takes effect between forecasts,
                // not inside a single aggregation.
                cancellationToken.ThrowIfCancellationRequested();

                // Each forecast time adds an equal share: with 4 times progress goes 25, 50, 75,
                // 100. An empty range never enters the loop, so the division by a zero length is
                // never evaluated.
                progress += (100.0 / dates.Length);
                task.ReportProgress(progress, StringHelper.FormatCurrentCulture(EntitiesResources.ProcessingDayForSerie, date, this.InputTimeSeries.Name));
                TraceSource.TraceVerbose(EntitiesResources.ProcessingDayForSerie, date, InputTimeSeries.Name);
                var dataSample = this.InputTimeSeries.GetForecastDataSamples(date, TimeSeriesExtensionQueryFlags.Empty);

                if (FilterOnComputeWindow)
                {
                    // A zero StartPeriod means no lower bound and a zero EndPeriod means no upper
                    // bound; both bounds are inclusive. With StartPeriod 1 h and EndPeriod 6 h, a
                    // forecast issued at T keeps samples from T+1 h through T+6 h.
                    if (this.StartPeriod != TimeSpan.Zero)
                    {
                        dataSample = dataSample.Where(e => e.Time >= date.Add(this.StartPeriod)).ToArray();
                    }
                    if (this.EndPeriod != TimeSpan.Zero)
                    {
                        dataSample = dataSample.Where(e => e.Time <= date.Add(this.EndPeriod)).ToArray();
                    }
                }

                var outputValue = InfluxDataSampleHelper.AggregateDataSamples(this.AggregationFunction, dataSample);

                // A null aggregate becomes a missing sample stamped with the forecast time rather
                // than being skipped, so each forecast time yields exactly one sample.
                yield return outputValue != null
                    ? InfluxDataSampleHelper.CreateRaw(date, outputValue.Value, isValid: true, quality: DataSampleQuality.Normal)
                    : InfluxDataSampleHelper.CreateMissing<double>(date);
            }
        }

        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            if (this.FilterOnComputeWindow)
            {
                // Filtering with both bounds zero would keep every sample, so this combination is
                // rejected.
                if (this.EndPeriod == TimeSpan.Zero && this.StartPeriod == TimeSpan.Zero)
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, "EndPeriod and StartPeriod should not be equal or equal to 0."));
                }
                // Order is checked only when both bounds are set: StartPeriod 2 h with EndPeriod 1
                // h, or both at 2 h, is an error, while a single non-zero bound always passes.
                if (this.EndPeriod != TimeSpan.Zero && this.StartPeriod != TimeSpan.Zero && this.EndPeriod <= this.StartPeriod)
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, "EndPeriod should be greater than startPeriod"));
                }
            }
        }
    }
}
