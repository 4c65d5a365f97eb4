/*
 * Turns raw samples from several input time series into one value per configured averaging window,
 * then pools those values across series and stores them. LoadSamples reads each series once over
 * the longest window ending at the given time. It aggregates each parameter's window with
 * Aggregation, and marks a result invalid when its largest gap exceeds that parameter's
 * MaxAllowedGap. AverageAndSaveValues takes that array, averages the valid entries sharing each
 * parameter's Duration, applies the parameter's conditions and writes one sample per parameter.
 * Progress runs 0 to 50 in the first method and 50 to 100 in the second, so a run calls them in
 * that order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.SteadyFlowInput))]
    public class SteadyFlowInput : IContextualValidatableObject
    {
        public static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        public SteadyFlowInput()
        {
            InputTimeSeriesReference = new EntityCollection<ScalarTimeSeries>();
            Parameters = new Collection<SteadyFlowInputParameter>();
            Aggregation = AggregationFunction.Sum;
        }

        public IList<ScalarTimeSeries> InputTimeSeries => InputTimeSeriesReference.Collection;

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Parameters))]
        public Collection<SteadyFlowInputParameter> Parameters { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Aggregation))]
        public AggregationFunction Aggregation { get; set; }

        /// <summary>
        /// Serialized under the name InputTimeSeries, which is also the public property that reads
        /// this collection's Collection.
        /// </summary>
        [DataMember(Name = nameof(InputTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.InputTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        private EntityCollection<ScalarTimeSeries> InputTimeSeriesReference { get; set; }

        #region Load and save

        public InputAverage[] LoadSamples(CancellationToken token, TaskProgress progress, DateTime time)
        {
            var values = new List<InputAverage>();

            // With no parameters or no input series, an empty array comes back and no progress is
            // reported.
            if (Parameters.Count == 0 || InputTimeSeries.Count == 0)
            {
                return values.ToArray();
            }

            // One read per series covers every window: with durations of 1 h and 24 h and time
            // 12:00, startTime is 12:00 the previous day, and each parameter filters its own span
            // from that load.
            var maxDuration = Parameters.Max(e => e.Duration);
            DateTime startTime = time.Add(-maxDuration);

            int l = 0;
            foreach (var inputSerie in InputTimeSeries)
            {
                token.ThrowIfCancellationRequested();

                string operation = string.Format(EntitiesResources.LoadingData, inputSerie.Name, startTime, time);
                progress.ReportOperation(operation);
                TraceSource.TraceInformation(operation);

                var dataSamples = inputSerie.GetValidDataSamples(startTime, time);

                // Reported after each load with the pre-increment index, so 4 series give 0, 12.5,
                // 25 and 37.5; this method never reaches 50.
                progress.ReportProgress((50.0 * l++) / InputTimeSeries.Count);

                token.ThrowIfCancellationRequested();

                foreach (var parameter in Parameters)
                {
                    // Built before any check, so a window with no samples or a null aggregate is
                    // still added below without Value or IsValid being set here.
                    var input = new InputAverage(parameter.Duration, parameter.Ratio);
                    token.ThrowIfCancellationRequested();
                    DateTime parameterStartTime = time.Add(-parameter.Duration);
                    // The strict comparison drops a sample lying exactly on the window start; the
                    // deferred query is enumerated again by Count, First, Last and Zip.
                    var samples = dataSamples.Where(e => e.Time > parameterStartTime);
                    if (samples.Count() > 0)
                    {
                        var average = InfluxDataSampleHelper.AggregateDataSamples(Aggregation, samples);

                        if (average != null)
                        {
                            // Takes samples in their returned order and uses the largest of the
                            // neighbour spacing, window start to first sample, and last sample to
                            // time. For a 1 h window ending 12:00 with samples at 11:10, 11:30 and
                            // 11:55, the gaps are 10, 20, 25 and 5 min, so 25 min is compared with
                            // MaxAllowedGap. A single sample has no pairs, so DefaultIfEmpty makes
                            // the inner gap zero.
                            var maxGap = samples.Zip(samples.Skip(1), (current, next) => next.Time - current.Time).DefaultIfEmpty(TimeSpan.Zero).Max(e => e);
                            var startGap = samples.First().Time - parameterStartTime;
                            var endGap = time - samples.Last().Time;

                            var maxTicks = Math.Max(maxGap.Ticks, Math.Max(startGap.Ticks, endGap.Ticks));
                            var maxTimespan = TimeSpan.FromTicks(maxTicks);

                            // The value is kept even when the gap check fails; only IsValid
                            // differs.
                            input.Value = average.Value;

                            if (maxTicks <= parameter.MaxAllowedGap.Ticks)
                            {
                                input.IsValid = true;
                            }
                            else
                            {
                                TraceSource.TraceInformation(string.Format(EntitiesResources.ValidityConditionNotMet, parameter.MaxAllowedGap, maxTimespan));
                                input.IsValid = false;
                            }
                        }
                    }
                    else
                    {
                        TraceSource.TraceInformation(string.Format(EntitiesResources.NoValidDataFound, parameterStartTime, time));
                    }

                    // One entry per series and parameter, so 3 series with 2 parameters give 6
                    // entries, series order first.
                    values.Add(input);
                }
            }

            return values.ToArray();
        }

        public InputAverage[] AverageAndSaveValues(CancellationToken token, TaskProgress progress, InputAverage[] inputs, DateTime time, IComputeDispatcherFactory dispatcherFactory)
        {
            var values = new List<InputAverage>();

            if (Parameters.Count == 0)
            {
                return values.ToArray();
            }

            int i = 0;
            foreach (var parameter in Parameters)
            {
                var input = new InputAverage(parameter.Duration, parameter.Ratio);
                token.ThrowIfCancellationRequested();

                var operation = string.Format(EntitiesResources.ProcessingStep, parameter.Duration);
                progress.ReportOperation(operation);
                TraceSource.TraceInformation(operation);

                // Starts as a missing sample at time; if no valid input matches this duration,
                // this missing sample is what gets saved and dispatched.
                var dataSample = InfluxDataSampleHelper.CreateMissing<double>(time);
                // Matched by Duration only, pooling all series: valid 1 h values 2, 4 and 6
                // average to 4.
                var samples = inputs.Where(e => e.Duration == parameter.Duration && e.IsValid);
                if (samples.Count() > 0)
                {
                    double average = samples.Average(v => v.Value);
                    dataSample = InfluxDataSampleHelper.CreateRaw(time, average);
                    input.IsValid = dataSample.IsValid;
                    input.Value = dataSample.Value;

                    // The first failing condition ends the loop and resets the returned input to 0
                    // and invalid; dataSample is left unchanged and is what gets saved below.
                    foreach (var condition in parameter.Conditions)
                    {
                        if (!condition.IsConditionVerified(dataSample.Value))
                        {
                            TraceSource.TraceWarning(EntitiesResources.ConditionNotVerified);
                            input.Value = 0;
                            input.IsValid = false;

                            break;
                        }
                    }
                }

                values.Add(input);

                // With 2 parameters this reports 50 and then 75.
                progress.ReportProgress((50.0 * i++) / Parameters.Count + 50);

                // A dispatcher is created and disposed per parameter; the sample is saved to the
                // output source before being appended as an observed compute.
                using (var dispatcher = dispatcherFactory.Create(nameof(SteadyFlowInput)))
                {
                    parameter.OutputTimeSeries.Source.SaveDataSample(dataSample);
                    dispatcher.AppendObservedCompute(new[] { dataSample }, parameter.OutputTimeSeries);
                }
            }

            return values.ToArray();
        }

        #endregion

        public void Validate(IObjectValidationContext context)
        {
            context.CheckCollectionIsNotEmpty(this, InputTimeSeriesReference);
            if (Parameters.Count == 0)
            {
                context.AddError(new ObjectValidationError() { Message = EntitiesResources.MissingParameters });
            }
        }
    }
}
