using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Runtime.Serialization;

using Range = System.ComponentModel.DataAnnotations.RangeAttribute;

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// Compute method to compute a difference on an Index with automatic re-set on roll
    /// Periodic variant
    /// </summary>
    /// <remarks>If values in the index go from a high value to a low value the roll effect is taken into account</remarks>
    [DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.PeriodicIndexDifference))]
    public class PeriodicIndexDifference : PeriodicComputeMethodBase<double>
    {
        /// <summary>
        /// Period over which the computation is performed
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [PositiveTimeSpan(AllowZero = false)]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.Period))]
        public TimeSpan Period { get; set; }

        /// <summary>
        /// The maximum period difference between the sample and the compute time
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [PositiveTimeSpan(AllowZero = false)]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.MaxOutOfPeriodRange))]
        public TimeSpan MaxOutOfPeriodRange { get; set; }

        /// <summary>
        /// Offset to apply to the computed data (before the scale)
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.DataOffset))]
        public double DataOffset { get; set; }

        /// <summary>
        /// Scale to apply to the computed data (after the offset)
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.DataScale))]
        public double DataScale { get; set; }

        /// <summary>
        /// The maximum value (if the value is reached, a roll to the minimum value is performed)
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue(true)]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.MaximumValue))]
        public double MaximumValue { get; set; }

        /// <summary>
        /// The minimum value ( if the value is reached value, a roll to the minimum value is performed)
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue(true)]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.MinimumValue))]
        public double MinimumValue { get; set; }

        /// <summary>
        /// The input source series to discretize
        /// </summary>
        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries InputTimeSeries
        {
            get => InputTimeSeriesReference.Instance;
            set => InputTimeSeriesReference.Instance = value;
        }


        [DataMember(Name = nameof(InputTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.TimeSeries))]
        private ScalarTimeSeriesReference InputTimeSeriesReference { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public PeriodicIndexDifference()
        {
            InputTimeSeriesReference = new();
            MaximumValue = 1000000;
            MinimumValue = 0;
            Period = TimeSpan.FromHours(1);
            DataOffset = 0;
            DataScale = 1;
            MaxOutOfPeriodRange = TimeSpan.FromHours(1);
        }

        /// <inheritdoc />
        public override DataSample<double> Compute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IPeriodicComputeContext computeContext)
        {
            var inputSamples = inputDataSamples.Get(InputTimeSeries);
            // Dropping invalid samples and those outside [MinimumValue, MaximumValue] before
            // sorting means that both boundary lookups and interpolation use only in-range values.
            var samples = inputSamples
                .Where(ds => ds.IsValidAndNotMissing())
                .Where(ds => ds.Value >= MinimumValue && ds.Value <= MaximumValue)
                .OrderBy(ds => ds.Time)
                .ToArray(); //Valid and in data range samples ordered by time

            var startTime = time;
            // The window runs from time to time + Period. A sample is needed at or before each
            // end, which is why the input window also includes the beginning and ending samples.
            var endTime = time.Add(Period);

            // Reject the period early so that the lookups below only run when both boundaries can
            // be bracketed.
            var isComputable = IsComputationPossible(samples, startTime, endTime, MaxOutOfPeriodRange);


            if (!isComputable)
                return InfluxDataSampleHelper.CreateMissing<double>(startTime);


            var samplesForComputation = new List<DataSample<double>>();


            //Found samples contains startTime < endTime
            var firstSample = samples.LastOrDefault(sample => sample.Time <= time);
            var lastSample = samples.FirstOrDefault(sample => sample.Time >= endTime);


            if (firstSample == null || lastSample == null)
                return InfluxDataSampleHelper.CreateMissing<double>(startTime);


            // When no sample falls exactly on startTime, replace the boundary with a linear
            // interpolation. For example, 100 at 09:50 and 120 at 10:10 give 110 at 10:00.
            if (firstSample.Time != startTime)
            {
                var firstIdx = Array.IndexOf(samples, firstSample);
                // If no later sample exists, the earlier raw sample is kept as the boundary
                // unchanged.
                if (samples.Length > firstIdx + 1)
                {
                    var sampleAfterStart = samples[firstIdx + 1];
                    var interpolatedValue = InterpolateValueAtTime(startTime, firstSample, sampleAfterStart);

                    firstSample = InfluxDataSampleHelper.CreateRaw<double>(startTime, interpolatedValue, true, DataSampleQuality.NotEvaluated);
                }
            }
            //We add the first sample in both case, because it's needed for the first difference calculation
            samplesForComputation.Add(firstSample);


            // The same interpolation is applied at endTime, using the sample just before
            // lastSample.
            if (lastSample.Time != endTime)
            {
                var lastIdx = Array.IndexOf(samples, lastSample);

                if (lastIdx - 1 >= 0)
                {
                    var sampleBeforeEnd = samples[lastIdx - 1];
                    var interpolatedValue = InterpolateValueAtTime(endTime, sampleBeforeEnd, lastSample);

                    lastSample = InfluxDataSampleHelper.CreateRaw<double>(endTime, interpolatedValue, true, DataSampleQuality.NotEvaluated);
                }
            }
            // Only samples strictly inside the window are added here, because the two boundary
            // samples are added separately and must not be counted twice.
            samplesForComputation.AddRange(samples.Where(sample => sample.Time > startTime && sample.Time < endTime));
            samplesForComputation.Add(lastSample);


            var result = 0.0;

            var previousSample = samplesForComputation[0];

            // Summing pairwise differences lets a roll between any two consecutive samples be
            // corrected on its own.
            foreach (var sample in samplesForComputation.Skip(1))
            {
                result += ComputeDifference(sample.Value, previousSample.Value);
                previousSample = sample;
            }

            // Scale is applied first, then offset. For example, a sum of 50 with scale 2 and
            // offset 1 gives 101.
            result = result * DataScale + DataOffset;

            // The result is marked estimated whenever the number of samples used differs from the
            // number received, for example after filtering or adding an interpolated boundary.
            var quality = DataSampleQualityMethod
                .Compute(samplesForComputation)
                .WithEstimated(inputSamples.Length != samplesForComputation.Count);

            var validity = ComputeMethodHelper.GetMergedValidity(samplesForComputation);

            return InfluxDataSampleHelper.CreateRaw<double>(time, result, validity, quality);
        }

        /// <inheritdoc />
        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);

            // A zero scale is only a warning. With it, every result equals DataOffset.
            if (DataScale == 0)
                context.AddPropertyWarning<double>(() => DataScale, TimeSeriesResourcesUI.DataScaleError, TimeSeriesResourcesUI.DataScale);

            context.CheckEntityReferenceIsNotNull(this, InputTimeSeriesReference);
        }

        /// <inheritdoc />
        protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
        {
            configuration.SetupPeriod(Period).InLocalTime(configuration.ServiceProvider.GetService<ITimeService>());
            // The beginning and ending samples outside the period are required for the boundary
            // lookups in Compute.
            configuration.SetupInputWindow(InputTimeSeries).TakeAfter(Period).IncludeBeginningDataSample().IncludeEndingDataSample();
        }

        /// <inheritdoc />
        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);

            dependencies.RegisterInputs(InputTimeSeries);
        }

        private double ComputeDifference(double value, double previousValue)
        {
            // A negative step is taken as a roll past MaximumValue. For example, with range
            // 0..1000000, going from 999990 to 10 gives -999980 + 1000000 = 20.
            var difference = value - previousValue;

            // On a roll back to the start of the index
            if (difference < 0)
                difference = difference + MaximumValue - MinimumValue;

            return difference;
        }

        /// <summary>
        /// Linear interpolation between two samples. It returns 0 when either sample is null.
        /// </summary>
        private double InterpolateValueAtTime(DateTime searchedTime, DataSample<double>? first, DataSample<double>? second)
        {
            if (first?.Time == null || second?.Time == null)
                return 0;

            var valueChangeOverTime = second.Value - first.Value;
            var timeDelta = (second.Time - first.Time).TotalSeconds;
            var elapsedSeconds = (searchedTime - first.Time).TotalSeconds;

            return first.Value + elapsedSeconds * (valueChangeOverTime / timeDelta);
        }

        /// <summary>
        /// This needs at least two samples, one at or before startTime and one at or after endTime.
        /// When either boundary must be interpolated, at least three samples must also lie within
        /// the window widened by maxPeriod on both sides.
        /// </summary>
        private bool IsComputationPossible(DataSample<double>[] samples, DateTime startTime, DateTime endTime, TimeSpan maxPeriod)
        {
            if (samples.Length < 2)
                return false;

            var firstSample = samples.LastOrDefault(sample => sample.Time <= startTime);
            var lastSample = samples.FirstOrDefault(sample => sample.Time >= endTime);

            // Sample found before and/or after startTime/endTime
            if (firstSample == null || lastSample == null)
                return false;



            // An exact sample on both boundaries needs no interpolation, so two bracketing samples
            // are enough.
            var firstSampleExist = firstSample.Time == startTime;
            var lastSampleExist = lastSample.Time == endTime;


            // If both startTime and endTime samples exist, no need for more checks
            if (firstSampleExist && lastSampleExist)
                return true;

            // We need at minimum three sample to the computation is possible 
            // as we need to interpolate a missing firstSample/lastSample
            // (We don't need to interpolate if they already exist)

            var totalSamples = samples.Count(sample => sample.Time >= startTime - maxPeriod && sample.Time <= endTime + maxPeriod);


            //We take the samples in the time frame, if it's 2 sample only, we need to be sure they encompass start and end time
            if (totalSamples < 3)
                return false;

            // The remaining checks are moved into the computation, because it's easier to deal with consecutive samples
            return true;
        }

        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
    }
}
