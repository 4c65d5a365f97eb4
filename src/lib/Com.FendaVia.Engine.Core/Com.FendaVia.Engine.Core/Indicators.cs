/*
 * Turns the bounds of an IIndicatorComputeContext plus the time series, computers, validation
 * functions, filter and flags that a caller registers into an immutable indicator context for
 * instant or scalar computation. The caller registers options in any order on a builder from
 * Create, then calls BuildIndicatorContext, which copies the builder's fields into a new time
 * context and an InstantIndicatorContext or ScalarIndicatorContext. These contexts expose start,
 * end, periods and snapshot time by reading their TimeIndicatorContext. They keep the series and
 * computers fixed after construction, while IncludePreviousDataSamples and ScalarSampleFilter stay
 * settable. ResultsAggregationStep reads the ValidationFunctions built here and runs them on each
 * computed result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Indicators.Calculs.Calculator;
using FendaVia.Influx.TimeSeries;

#nullable enable

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// T is the concrete builder, and only UseSeriesComputer returns it. The other fluent methods
    /// return this base type, so a chain can call BuildIndicatorContext directly only after
    /// UseSeriesComputer or a cast.
    /// </summary>
    public abstract class IndicatorContextBuilder<T>
    {
        /// <summary>
        /// Both computers stay null until UseSamplesComputer or UseSeriesComputer is called.
        /// BuildIndicatorContext passes them with the null-forgiving operator to constructors that
        /// check them with ValidationHelper.IsNotNull.
        /// </summary>
        protected ISamplesComputer? samplesAggregationComputer;
        protected ISamplesComputer? seriesAggregationComputer;
        protected List<ScalarTimeSeries> timeSeries = new List<ScalarTimeSeries>();
        /// <summary>
        /// Collected here and copied into the built context. ResultsAggregationStep later passes
        /// them to ComputeSamples, and a single false result marks the output through
        /// ValidatePostProcessing.
        /// </summary>
        protected List<Func<double?, bool>> validationsFunctions = new List<Func<double?, bool>>();
        protected IScalarSampleFilter? scalarSampleFilter;
        /// <summary>
        /// Only read inside BuildIndicatorContext, so changes to this object's times before the
        /// build are picked up.
        /// </summary>
        protected IIndicatorComputeContext context;
        protected bool includePrevious;
        protected bool includeDataSampleOnIntervalEnd;

        protected IndicatorContextBuilder(IIndicatorComputeContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Null entries are skipped and the whole list is rebuilt with Distinct, so registering a
        /// series twice keeps one copy under ScalarTimeSeries equality. A null array itself makes
        /// Where throw.
        /// </summary>
        public IndicatorContextBuilder<T> RegisterTimeSeries(params ScalarTimeSeries[] series)
        {
            timeSeries.AddRange(series.Where(s => s is not null));
            timeSeries = timeSeries.Distinct().ToList();

            return this;
        }

        public IndicatorContextBuilder<T> IncludePreviousSample()
        {
            includePrevious = true;
            return this;
        }

        public IndicatorContextBuilder<T> IncludeDataSampleOnIntervalEnd()
        {
            includeDataSampleOnIntervalEnd = true;
            return this;
        }

        /// <summary>
        /// Distinct keeps only one of any delegates that compare equal, meaning the same method on
        /// the same target. A repeat call adds a second check only if IsPositive returns a delegate
        /// that is not equal to the first.
        /// </summary>
        public IndicatorContextBuilder<T> ShouldBePositive()
        {
            validationsFunctions.Add(IndicatorValidationsHelpers.IsPositive());
            validationsFunctions = validationsFunctions.Distinct().ToList();
            return this;
        }

        /// <summary>
        /// Null delegates are filtered out, then duplicates by delegate equality are removed, and
        /// the order of first insertion is kept.
        /// </summary>
        public IndicatorContextBuilder<T> RegisterValidationFunctions(params Func<double?, bool>[] listOfValidationsFunctions)
        {
            validationsFunctions.AddRange(listOfValidationsFunctions.Where(s => s != null));
            validationsFunctions = validationsFunctions.Distinct().ToList();

            return this;
        }

        /// <summary>
        /// Wraps the aggregation enum in a DefaultSamplesCalculator. Calling either overload again
        /// replaces the earlier computer rather than adding one.
        /// </summary>
        public IndicatorContextBuilder<T> UseSamplesComputer(AggregationFunction aggregation)
        {
            return this.UseSamplesComputer(new DefaultSamplesCalculator(aggregation));
        }

        public IndicatorContextBuilder<T> UseSamplesComputer(ISamplesComputer samplesComputer)
        {
            samplesAggregationComputer = samplesComputer;
            return this;
        }

        public IndicatorContextBuilder<T> UseSampleFilter(IScalarSampleFilter sampleFilter)
        {
            scalarSampleFilter = sampleFilter;
            return this;
        }

        /// <summary>
        /// Declared abstract so that each subclass returns its own type and the chain can reach its
        /// BuildIndicatorContext.
        /// </summary>
        public abstract T UseSeriesComputer(AggregationFunction aggregation);
        public abstract T UseSeriesComputer(ISamplesComputer samplesComputer);
    }

    public sealed class InstantIndicatorContextBuilder : IndicatorContextBuilder<InstantIndicatorContextBuilder>
    {
        /// <summary>
        /// A third computer, needed only by instant contexts. InstantIndicatorContext checks that
        /// it is not null.
        /// </summary>
        private ISamplesComputer? resultsAggregationComputer;

        public InstantIndicatorContextBuilder(IIndicatorComputeContext context) : base(context)
        {
        }

        public static InstantIndicatorContextBuilder Create(IIndicatorComputeContext context)
        {
            return new InstantIndicatorContextBuilder(context);
        }

        public override InstantIndicatorContextBuilder UseSeriesComputer(AggregationFunction aggregation)
        {
            return this.UseSeriesComputer(new DefaultSamplesCalculator(aggregation));
        }

        public override InstantIndicatorContextBuilder UseSeriesComputer(ISamplesComputer samplesComputer)
        {
            seriesAggregationComputer = samplesComputer;
            return this;
        }

        public InstantIndicatorContextBuilder UseResultsComputer(AggregationFunction aggregation)
        {
            return UseResultsComputer(new DefaultSamplesCalculator(aggregation));
        }

        public InstantIndicatorContextBuilder UseResultsComputer(ISamplesComputer samplesComputer)
        {
            resultsAggregationComputer = samplesComputer;
            return this;
        }

        /// <summary>
        /// The time context gets no compute period from the caller. InstantTimeIndicatorContext
        /// derives one from the start and end, so context.ComputePeriod is ignored on this path.
        /// </summary>
        public InstantIndicatorContext BuildIndicatorContext()
        {
            InstantIndicatorContext indicatorContext = new InstantIndicatorContext(
                new InstantTimeIndicatorContext(context.StartTime, context.EndTime, context.AggregationPeriod, includeDataSampleOnIntervalEnd, context.SnapshotTime),
                timeSeries,
                samplesAggregationComputer!,
                seriesAggregationComputer!,
                resultsAggregationComputer!)
            {
                IncludePreviousDataSamples = includePrevious,
            };

            // The context's list starts empty, so skipping an empty list leaves the same state.
            // ScalarSampleFilter below likewise stays null unless a filter was set.
            if (validationsFunctions.Count > 0)
            {
                indicatorContext.RegisterValidatationFunctions(validationsFunctions);
            }

            if (scalarSampleFilter != null)
            {
                indicatorContext.ScalarSampleFilter = scalarSampleFilter;
            }

            return indicatorContext;
        }
    }

    public sealed class ScalarIndicatorContextBuilder : IndicatorContextBuilder<ScalarIndicatorContextBuilder>
    {
        public ScalarIndicatorContextBuilder(IIndicatorComputeContext context) : base(context)
        {
        }

        public static ScalarIndicatorContextBuilder Create(IIndicatorComputeContext context)
        {
            return new ScalarIndicatorContextBuilder(context);
        }

        public override ScalarIndicatorContextBuilder UseSeriesComputer(AggregationFunction aggregation)
        {
            return this.UseSeriesComputer(new DefaultSamplesCalculator(aggregation));
        }

        public override ScalarIndicatorContextBuilder UseSeriesComputer(ISamplesComputer samplesComputer)
        {
            seriesAggregationComputer = samplesComputer;
            return this;
        }

        public ScalarIndicatorContext BuildIndicatorContext()
        {
            // Unlike the instant build, this passes context.ComputePeriod through unchanged and
            // needs no results computer.
            ScalarIndicatorContext indicatorContext = new ScalarIndicatorContext(
                new ScalarTimeIndicatorContext(context.StartTime, context.EndTime, context.AggregationPeriod, context.ComputePeriod, includeDataSampleOnIntervalEnd, context.SnapshotTime),
                timeSeries,
                samplesAggregationComputer!,
                seriesAggregationComputer!)
            {
                IncludePreviousDataSamples = includePrevious
            };

            if (validationsFunctions.Count > 0)
            {
                indicatorContext.RegisterValidatationFunctions(validationsFunctions);
            }

            if (scalarSampleFilter != null)
            {
                indicatorContext.ScalarSampleFilter = scalarSampleFilter;
            }

            return indicatorContext;
        }
    }

    /// <summary>
    /// Holds what the time context does not: the series and the two computers, all fixed at
    /// construction.
    /// </summary>
    public abstract class ComputeIndicatorContext
    {
        private readonly List<ScalarTimeSeries> timeSeries = new List<ScalarTimeSeries>();

        protected ComputeIndicatorContext(
            IEnumerable<ScalarTimeSeries> timeSeries,
            ISamplesComputer samplesAggregationComputer,
            ISamplesComputer seriesAggregationComputer)
        {
            ValidationHelper.IsNotNull(timeSeries);
            ValidationHelper.IsNotNull(samplesAggregationComputer);
            ValidationHelper.IsNotNull(seriesAggregationComputer);

            // Nulls and duplicates are dropped again here, because these contexts can also be
            // built directly without a builder.
            this.timeSeries.AddRange(timeSeries.Where(t => t != null).Distinct());
            SamplesAggregationComputer = samplesAggregationComputer;
            SeriesAggregationComputer = seriesAggregationComputer;
        }

        public bool IncludePreviousDataSamples { get; set; }

        public IEnumerable<ScalarTimeSeries> TimeSeries => timeSeries;

        public ISamplesComputer SamplesAggregationComputer { get; }

        public ISamplesComputer SeriesAggregationComputer { get; }

        public IScalarSampleFilter? ScalarSampleFilter { get; set; }
    }

    /// <summary>
    /// Every time property reads through to the wrapped TimeIndicatorContext, so it cannot diverge
    /// from the values checked in that constructor.
    /// </summary>
    public abstract class IndicatorContext : ComputeIndicatorContext, IIndicatorContext
    {
        private readonly TimeIndicatorContext timeIndicatorContext;
        private readonly List<Func<double?, bool>> validationFunctions = new List<Func<double?, bool>>();

        protected IndicatorContext(
            TimeIndicatorContext timeIndicatorContext,
            IEnumerable<ScalarTimeSeries> timeSeries,
            ISamplesComputer samplesAggregationComputer,
            ISamplesComputer seriesAggregationComputer) : base(timeSeries, samplesAggregationComputer, seriesAggregationComputer)
        {
            ValidationHelper.IsNotNull(timeIndicatorContext);
            this.timeIndicatorContext = timeIndicatorContext;
        }

        public DateTime StartTime => timeIndicatorContext.StartTime;

        public DateTime EndTime => timeIndicatorContext.EndTime;

        public DateTime? SnapshotTime => timeIndicatorContext.SnapshotTime;

        public TimeSpan AggregationPeriod => timeIndicatorContext.AggregationPeriod;

        public ComputePeriod ComputePeriod => timeIndicatorContext.ComputePeriod;

        public IEnumerable<Func<double?, bool>> ValidationFunctions => validationFunctions;

        public bool IncludeDataSampleOnIntervalEnd => timeIndicatorContext.IncludeDataSampleOnIntervalEnd;

        /// <summary>
        /// Appends without removing duplicates, so a second call adds the functions again and each
        /// one would then run twice.
        /// </summary>
        public void RegisterValidatationFunctions(IEnumerable<Func<double?, bool>> validationFunctions)
        {
            ValidationHelper.IsNotNull(validationFunctions);
            this.validationFunctions.AddRange(validationFunctions);
        }
    }

    /// <summary>
    /// Adds the results computer on top of the sample and series computers, which the builder sets
    /// through UseResultsComputer.
    /// </summary>
    public class InstantIndicatorContext : IndicatorContext, IInstantIndicatorContext
    {
        public InstantIndicatorContext(
            TimeIndicatorContext timeIndicatorContext,
            IEnumerable<ScalarTimeSeries> timeSeries,
            ISamplesComputer samplesAggregationComputer,
            ISamplesComputer seriesAggregationComputer,
            ISamplesComputer resultsAggregationComputer) : base(timeIndicatorContext, timeSeries, samplesAggregationComputer, seriesAggregationComputer)
        {
            ValidationHelper.IsNotNull(resultsAggregationComputer);
            ResultsAggregationComputer = resultsAggregationComputer;
        }

        public ISamplesComputer ResultsAggregationComputer { get; }
    }

    public sealed class InstantTimeIndicatorContext : TimeIndicatorContext
    {
        /// <summary>
        /// The compute period spans the whole interval. For a start at 00:00 and an end at 06:00,
        /// ComputePeriod.Create gets those bounds and a 6-hour span.
        /// </summary>
        public InstantTimeIndicatorContext(
            DateTime startTime,
            DateTime endTime,
            TimeSpan aggregationPeriod,
            bool includeDataSampleOnIntervalEnd = false,
            DateTime? snapshotTime = default)
            : base(startTime, endTime, aggregationPeriod, ComputePeriod.Create(startTime, endTime, endTime - startTime), includeDataSampleOnIntervalEnd, snapshotTime)
        {
        }
    }

    public sealed class ScalarIndicatorContext : IndicatorContext, IScalarIndicatorContext
    {
        public ScalarIndicatorContext(
            TimeIndicatorContext timeIndicatorContext, 
            IEnumerable<ScalarTimeSeries> timeSeries, 
            ISamplesComputer samplesAggregationComputer,
            ISamplesComputer seriesAggregationComputer
            ) : base(timeIndicatorContext, timeSeries, samplesAggregationComputer, seriesAggregationComputer)
        {
        }
    }

    public sealed class ScalarTimeIndicatorContext : TimeIndicatorContext
    {
        public ScalarTimeIndicatorContext(
            DateTime startTime,
            DateTime endTime,
            TimeSpan aggregationPeriod,
            ComputePeriod computePeriod,
            bool includeDataSampleOnIntervalEnd = false,
            DateTime? snapshotTime = default)
            : base(startTime, endTime, aggregationPeriod, computePeriod, includeDataSampleOnIntervalEnd, snapshotTime)
        {
        }
    }

    /// <summary>
    /// Immutable after construction, holding the interval, aggregation period, compute period,
    /// snapshot time and interval-end flag that the indicator contexts expose.
    /// </summary>
    public abstract class TimeIndicatorContext
    {
        protected TimeIndicatorContext(
            DateTime startTime,
            DateTime endTime,
            TimeSpan aggregationPeriod,
            ComputePeriod computePeriod,
            bool includeDataSampleOnIntervalEnd = false,
            DateTime? snapshotTime = default)
        {
            // Checks with ValidationHelper.IsGreaterThan that the end lies after the start, before
            // any property is assigned.
            ValidationHelper.IsGreaterThan(endTime, startTime);
            ValidationHelper.IsNotNull(computePeriod);

            // Only TimeSpan.Zero is tested here, and it raises ArgumentNullException. Negative
            // spans do not reach this branch.
            if (aggregationPeriod == TimeSpan.Zero)
            {
                throw new ArgumentNullException(nameof(aggregationPeriod));
            }

            StartTime = startTime;
            EndTime = endTime;
            SnapshotTime = snapshotTime;
            AggregationPeriod = aggregationPeriod;
            ComputePeriod = computePeriod;
            IncludeDataSampleOnIntervalEnd = includeDataSampleOnIntervalEnd;
        }

        public DateTime StartTime { get; }

        public DateTime EndTime { get; }

        public DateTime? SnapshotTime { get; }

        public TimeSpan AggregationPeriod { get; }

        public ComputePeriod ComputePeriod { get; }

        public bool IncludeDataSampleOnIntervalEnd { get; }
    }
}
