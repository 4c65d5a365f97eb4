/*
 * Turns a cumulative pluviometer index into the precipitation for each period: OnInitialize sizes
 * the period and input window, then Compute takes the last reading at or before the period start
 * as a baseline. It then sums the positive steps between consecutive readings up to the period
 * end, skipping any step that is not above zero or not below MaximumAllowedIncrement.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Runtime.Serialization;


namespace FendaVia.Influx.TimeSeries
{
    [DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
    public class PrecipitationFromPluviometerIndex : PeriodicComputeMethodBase<double>
    {
        /// <summary>
        /// Accumulation time for precipitation
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue(false)]
        public TimeSpan TimeSpan { get; set; }

        /// <summary>
        /// Maximum allowed increment in index to ignore rollbacks
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Range(0.2, 100d)]
        public double MaximumAllowedIncrement { get; set; }

        /// <summary>
        /// The input source series to discretize
        /// </summary>
        [DisplayName("Input")]
        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries InputTimeSeries
        {
            get => InputTimeSeriesReference.Instance;
            set => InputTimeSeriesReference.Instance = value;
        }

        [DataMember(Name = nameof(InputTimeSeries))]
        [ConfigurationPersistable]
        private ScalarTimeSeriesReference InputTimeSeriesReference { get; set; }

        public PrecipitationFromPluviometerIndex()
        {
            InputTimeSeriesReference = new();
            // Default 0.5: a step of 0.3 is counted, while a step of 0.5 or more is ignored as a
            // jump or reset.
            MaximumAllowedIncrement = 0.5;
            TimeSpan = TimeSpan.FromMinutes(5);
        }


        /// <inheritdoc />
        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);

            context.CheckEntityReferenceIsNotNull(this, InputTimeSeriesReference);
        }

        /// <inheritdoc />
        public override DataSample<double> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IPeriodicComputeContext context)
        {
            var dss = dataSamples.Get(InputTimeSeries);
            var dataSamplesToCompute = dss.Where(i => i.IsNotMissing()).ToList();

            if (dataSamplesToCompute.Count == 0)
                return InfluxDataSampleHelper.CreateMissing<double>(time);

            // One non-missing sample that fails IsValidate makes the whole period missing, rather
            // than partly computed.
            if (dataSamplesToCompute.Any(ds => !ds.Value.IsValidate()))
            {
                TraceSource.TraceVerbose(TimeSeriesResources.ValueInputNotValid, string.Empty, TimeSeries.Name);
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            var endTime = time.Add(TimeSpan);


            // Compute precipitation
            DataSample<double>? previousSample = null;
            // Baseline: the last sample, in list order, at or before the period start; without it
            // no difference can be formed and the period is missing.
            previousSample = dataSamplesToCompute.LastOrDefault(d => d.Time <= time);

            if (previousSample != null)
            {
                var precipTot = 0.0;

                // Both bounds are inclusive, so a sample exactly at time is both the baseline and
                // the first loop item, adding a zero step.
                foreach (var dataSample in dataSamplesToCompute.Where(d => d.Time >= time && d.Time <= endTime).OrderBy(d => d.Time))
                {
                    // Rounding to 5 decimals keeps floating-point noise between two equal readings
                    // from counting as rain.
                    var value = Math.Round((dataSample.Value - previousSample.Value), 5);

                    // Example with a maximum of 0.5: readings 10.2, 10.4, 0.0 and 0.3 give steps
                    // 0.2, -10.4 and 0.3, so the total is 0.5 and the reset is skipped.
                    if (value > 0 && value < MaximumAllowedIncrement)
                        precipTot += value;

                    // The baseline advances even on skipped steps, so after a reset counting
                    // resumes from the new low reading.
                    previousSample = dataSample;
                }

                var quality = DataSampleQualityMethod.Compute(dataSamplesToCompute).WithEstimated(!(dss.Length == dataSamplesToCompute.Count));
                var validity = ComputeMethodHelper.GetMergedValidity(dataSamplesToCompute);
                return InfluxDataSampleHelper.CreateRaw<double>(time, precipTot, validity, quality);
            }

            return InfluxDataSampleHelper.CreateMissing<double>(time);
        }


        /// <inheritdoc />
        protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
        {
            configuration.SetupPeriod(TimeSpan).InLocalTime(configuration.ServiceProvider.GetService<ITimeService>());
            // The beginning data sample is requested along with the window because Compute needs a
            // reading at or before the period start.
            configuration.SetupInputWindow(InputTimeSeries).TakeAfter(TimeSpan).IncludeBeginningDataSample();
        }

        /// <inheritdoc />
        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);

            dependencies.RegisterInputs(InputTimeSeries);
        }

        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
    }
}
