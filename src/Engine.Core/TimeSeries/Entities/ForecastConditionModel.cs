/*
 * Runs every condition against the forecasts of its input series and writes one output sample per
 * forecast time: DefaultValue, the condition's OutputValue when DetectThreshold reports a held
 * threshold, or a missing sample when the filtered forecast is empty. Conditions are processed in
 * collection order, and their results merge into one dictionary keyed by forecast time. A later
 * non-missing sample replaces an earlier one, while a missing sample never overwrites. The merged
 * samples are saved to the output series' source and passed to a compute dispatcher once, after
 * all conditions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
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
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "ForecastConditionModel")]
    public class ForecastConditionModel : Model
    {
        #region Constructor

        public ForecastConditionModel()
        {
            // Models start enabled; Execute itself never reads this flag.
            Enable = true;

            Conditions = new Collection<ForecastConditionInput>();

            // The reference must exist before OutputTimeSeries is assigned, because that setter
            // writes into the reference's Instance.
            OutputTimeSeriesReference = new ScalarTimeSeriesReference(true);
            var ts = new ScalarTimeSeries();
            ts.Name = EntitiesResources.OutputTimeSeries;
            // Execute saves its results through this Source, so they land in this model-backed
            // data source.
            ts.Source = new ModelScalarDataSource();
            OutputTimeSeries = ts;
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// Gets or sets the conditions.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "Conditions")]
        public Collection<ForecastConditionInput> Conditions { get; set; }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "DefaultValue")]
        public double DefaultValue { get; set; }

        /// <summary>
        /// This property is not serialized itself; the series travels through
        /// OutputTimeSeriesReference, whose data member is named "OutputTimeSeries".
        /// </summary>
        public ScalarTimeSeries OutputTimeSeries
        {
            get => this.OutputTimeSeriesReference.Instance;
            set => this.OutputTimeSeriesReference.Instance = value;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Enable")]
        public bool Enable { get; set; }

        #endregion Public Properties

        /// <summary>
        /// Gets the output time series.
        /// </summary>
        [DataMember(Name = "OutputTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "OutputTimeSeries")]
        ScalarTimeSeriesReference OutputTimeSeriesReference { get; set; }

        #region Public Methods

        /// <summary>
        /// startTime and endTime only bound which forecast times are requested from each
        /// condition's series. Progress rises by 100 / Conditions.Count after each condition, so
        /// with 4 conditions it is reported as 0, 25, 50 and 75 before each one.
        /// </summary>
        public void Execute(IInfluxTaskExecutionContext context, TaskProgress task, DateTime startTime, DateTime endTime)
        {
            var currentTime = context.CurrentTime;

            var progress = 0d;
            var conditionCounter = 1;
            var outputSamples = new Dictionary<DateTime, DataSample<double>>();

            foreach (var condition in this.Conditions)
            {
                // The reported progress is the share finished before this condition, and the
                // counter is 1-based.
                task.ReportProgress(progress, EntitiesResources.ComputingCondition.FormatInvariantCulture(conditionCounter, Conditions.Count));

                // Retrieve forecast times.
                var forecastTimes = condition.TimeSeries.GetAllForecastTimes(startTime, endTime);
                foreach (var date in forecastTimes)
                {
                    // Each forecast time starts from DefaultValue and switches to OutputValue only
                    // when the threshold is detected.
                    var value = DefaultValue;
                    var outValidComputation = false;
                    // This placeholder is always replaced by one of the two branches below.
                    var currentOutputSample = InfluxDataSampleHelper.CreateMissing<double>(date);

                    TraceSource.TraceVerbose(EntitiesResources.NumberOfForecastTimesToCompute, forecastTimes.Length);

                    // Retrieve data sample (all, every and pass through => data to use)
                    var samples = condition.TimeSeries.GetForecastDataSamples(date, TimeSeriesExtensionQueryFlags.Empty);
                    if (condition.FilterFrom != null)
                    {
                        // Filter offsets are relative to the forecast time. For a date of 00:00
                        // with FilterFrom 1h and FilterTo 6h, only samples from 01:00 to 06:00
                        // inclusive are kept. ToArray keeps samples an array so that Length below
                        // still works.
                        samples = samples.Where(s => s.Time >= date.Add(condition.FilterFrom.Value)).ToArray();
                    }

                    if (condition.FilterTo != null)
                    {
                        samples = samples.Where(s => s.Time <= date.Add(condition.FilterTo.Value)).ToArray();
                    }

                    // An empty window produces a missing sample, and no threshold check is made.
                    if (samples.Length != 0)
                    {
                        outValidComputation = true;

                        // The forecast time is passed so that a time-series threshold is read at
                        // that same instant.
                        if (condition.DetectThreshold(date, samples))
                        {
                            value = condition.OutputValue;
                        }
                    }

                    if (outValidComputation)
                    {
                        currentOutputSample = InfluxDataSampleHelper.CreateRaw(date, value, true);
                    }
                    else
                    {
                        currentOutputSample = InfluxDataSampleHelper.CreateMissing<double>(date);

                        // The warning is formatted with the context's current time, not the
                        // forecast date.
                        TraceSource.TraceWarning(EntitiesResources.MissingSample.FormatInvariantCulture(currentTime));
                    }

                    // Copy result to temporal structure if needed.
                    // This patch is required because simple influx dictionary does not do the right treatment on duplicated sample date
                    if (!outputSamples.ContainsKey(date))
                    {
                        // The first condition to reach a date claims it, even with a missing
                        // sample.
                        outputSamples.Add(date, currentOutputSample);
                    }
                    else if (currentOutputSample.IsNotMissing())
                    {
                        // A later condition's valid sample wins even when it only holds
                        // DefaultValue. If condition 1 gives 5 at T and condition 2 gives the
                        // default 0 at T, the result is 0.
                        outputSamples[date] = currentOutputSample;
                    }
                }

                conditionCounter++;
                var conditionCount = Conditions.Count;
                // This step advances the progress value used in the next report.
                progress += 100.0 / conditionCount;
            }

            // Nothing is saved when no condition yielded any forecast time. A dictionary holding
            // only missing samples is still saved.
            if (outputSamples.Count > 0)
            {
                // save all the data samples and tell completee /o
                using (var dispatcher = context.ComputeDispatcherFactory.Create(Name))
                {
                    // The store and the dispatcher each receive their own list built from the
                    // merged values.
                    OutputTimeSeries.Source.SaveDataSamples(outputSamples.Values.ToList());
                    dispatcher.AppendObservedCompute(outputSamples.Values.ToList(), OutputTimeSeries);
                }
            }
        }

        /// <summary>
        /// Gets the output time series of this model.
        /// </summary>
        /// <returns>The output time series.</returns>
        public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore)
        {
            // This model reports no output series, whatever the entity store holds.
            return new List<ITimeSeriesBase>();
        }

        protected override void OnValidate(ICollection<ObjectValidationError> errors)
        {
            base.OnValidate(errors);

            // A model without conditions is a critical error; Execute would produce no samples for
            // it.
            if (Conditions.Count == 0)
            {
                errors.Add(new ObjectValidationError(ObjectValidationErrorType.ValidationCriticalError , "At least one condition should be defined."));
            }

        }

        protected override void OnSave(IEntitySavingContext context)
        {
            base.OnSave(context);
        }

        #endregion Public Methods

        #region Other members

        /// <summary>
        /// A single trace source is shared by all instances.
        /// </summary>
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        #endregion Other members
    }
}
