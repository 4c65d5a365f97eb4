using Microsoft.Extensions.Logging;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.ApplicationConfiguration;
using Lordetro.Em2s.Application.TimeSeries;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// <see cref="IComputeDispatcher"/> Implementation (Adaptation of time series engine)
    /// </summary>
    public sealed class ComputeDispatcher : IComputeDispatcher, IDisposable
    {
        // Trace source
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
        /// <summary>
        /// Shared by every dispatcher and replaced by SetComputeDispatherOptions. Its offset is
        /// copied at construction, so existing dispatchers keep the old value.
        /// </summary>
        private static InfluxComputeDispatcherOptions computeDispatcherOptions = new InfluxComputeDispatcherOptions();
        /// <summary>
        /// Static and read on every append and flush, so switching modes affects all existing
        /// dispatchers at once.
        /// </summary>
        private static bool isRealTimeMode = true;
        private readonly ITimeSeriesTrackerManager trackerManager;
        private readonly IComputeManager manager;
        private readonly TimeSeriesDataContainer timeSeriesDataContainer;
        private readonly string computeName;
        private readonly int maxDegreeOfParallelism = 1;
        private readonly List<ComputeItem> computeItems = new List<ComputeItem>();
        private TimeSpan realTimeSecurityLimitOffset = TimeSpan.FromMinutes(10);

        internal ComputeDispatcher(
            IComputeManager manager,
            ITimeSeriesTrackerManager trackerManager,
            bool deleteExistingDataSamples,
            string computeName = null,
            TimeSeriesDataContainer timeSeriesDataContainer = null)
        {
            this.computeName = computeName;
            this.manager = manager;
            this.trackerManager = trackerManager;
            this.timeSeriesDataContainer = timeSeriesDataContainer;

            // The offset is taken from the shared options, which overrides the ten-minute
            // initializer above.
            this.realTimeSecurityLimitOffset = computeDispatcherOptions.PresentTimeOffsetLimit;
            // parallelism level = half of CPU cores, min = 2
            this.maxDegreeOfParallelism = Environment.ProcessorCount / 2;
            // For example, 16 cores give 8 tasks, while 2 or 3 cores give 1, which is raised to 2.
            if (maxDegreeOfParallelism < 2)
            {
                this.maxDegreeOfParallelism = 2;
            }

            this.DeleteExistingDataSamples = deleteExistingDataSamples;
        }

        /// <summary>
        /// Gets a value indicating whether there's a computation in progress
        /// </summary>
        public static bool ComputingInProgress { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether any existing data samples falling within the requested time interval should be deleted before lauching the computation.
        /// Default value is false.
        /// </summary>
        public bool DeleteExistingDataSamples { get; set; }

        public TimeSpan RealTimeSecurityLimitOffset
        {
            get
            {
                return this.realTimeSecurityLimitOffset;
            }

            set
            {
                // The offset must be strictly positive. TimeSpan.MaxValue disables the future-time
                // check in both the append and flush paths.
                ValidationHelper.IsGreaterThan(value, TimeSpan.Zero);
                this.realTimeSecurityLimitOffset = value;
            }
        }

        /// <summary>
        /// Disposes the dispatcher
        /// </summary>
        public void Dispose()
        {
            // Disposing computes whatever is still queued, so disposal can take as long as a full
            // flush and can throw.
            this.Flush();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Adds a time series to be computed. Used to detect all inputs parameters
        /// </summary>
        /// <param name="startTime">The start time</param>
        /// <param name="endTime">The end time</param>
        /// <param name="timeSeries">The time series</param>
        public void AppendObservedCompute(DateTime startTime, DateTime endTime, IEnumerable<ITimeSeriesBase> timeSeries)
        {
            ValidationHelper.IsUtcDateTime(startTime);
            ValidationHelper.IsUtcDateTime(endTime);
            ValidationHelper.IsNotNull(timeSeries);

            // Check delay to now
            if (isRealTimeMode && this.realTimeSecurityLimitOffset != TimeSpan.MaxValue)
            {
                // With a 10 minute offset at 12:00, an end time of 12:11 is rejected. Nothing from
                // this call is queued when it throws.
                if (endTime > DateTime.UtcNow.Add(this.realTimeSecurityLimitOffset))
                {
                    throw new NotSupportedException($"Computation is not allowed in future ({endTime}");
                }
            }

            // The list itself is the lock shared with Flush, so appends made during a running
            // computation wait for the snapshot and then go to the next flush.
            lock (this.computeItems)
            {
                foreach (ITimeSeriesBase ts in timeSeries)
                {
                    // Every element must derive from TimeSeriesBase or the cast throws. Elements
                    // added before the failing one stay queued.
                    this.computeItems.Add(new ComputeItem(startTime, endTime, (TimeSeriesBase)ts));
                }
            }
        }

        /// <summary>
        /// Adds forecast time series data to be computed.
        /// </summary>
        /// <param name="startTime">Start time of time series data to compute</param>
        /// <param name="endTime">End time of time series data to compute</param>
        /// <param name="outputForecastTime">Time series data injection date time and the forecast point at which we requests time series data</param>
        /// <param name="timeSeries">The time series</param>
        public void AppendForecastCompute(DateTime startTime, DateTime endTime, DateTime outputForecastTime, IEnumerable<ITimeSeriesBase> timeSeries)
        {
            // None of the UTC, null or future-time checks done for observed items are applied to
            // forecast items.
            lock (this.computeItems)
            {
                foreach (ITimeSeriesBase ts in timeSeries)
                {
                    // An output forecast time equal to UtcMaxValueInSeconds makes the item count
                    // as observed, not forecast.
                    this.computeItems.Add(new ComputeItem(startTime, endTime, (TimeSeriesBase)ts, outputForecastTime));
                }
            }
        }

        /// <summary>
        /// Executes a compute dispatcher.
        /// </summary>
        /// <param name="computeOptions">The compute options.</param>
        public void ExecuteDispatcher(ComputeOptionsBase computeOptions)
        {
            this.manager.Compute(computeOptions);
        }

        /// <summary>
        /// Executes the computations
        /// </summary>
        /// <returns>
        /// Compute result. One query per forecast point compute.
        /// </returns>
        public ComputeResults[] Flush()
        {
            // Create query results
            List<ComputeResults> queryResults = new List<ComputeResults>();

            // Aggregate query items to two custom queries: forecasts and observed. Observed may contains several samples. Forecast can't
            // contains several samples because time series data engine don't support this right now
            List<ComputeOptionsBase> dispatcherQueries = new List<ComputeOptionsBase>();

            // Forecast queries are built first, so they are computed before the observed query. If
            // the observed future check throws, the queue is left intact because Clear is never
            // reached.
            lock (this.computeItems)
            {
                // Fill query with forecast query items
                dispatcherQueries.AddRange(this.GetTimeSeriesDispatcherForecastComputes());

                // Fill query with observed query items
                dispatcherQueries.AddRange(this.GetTimeSeriesDispatcherObservedComputes());

                // Clear query items
                this.computeItems.Clear();
            }

            // One stopwatch is reused for every query. Reset at the end of each pass keeps each
            // trace to that query's time only.
            Stopwatch sw = new Stopwatch();
            try
            {
                // Static, so it covers any dispatcher. The finally block clears it even when a
                // compute throws.
                ComputingInProgress = true;

                List<TimeSeriesTrackerComputeChange> trackerChanges = new List<TimeSeriesTrackerComputeChange>();

                // Compute final
                foreach (ComputeOptionsBase computeQuery in dispatcherQueries)
                {
                    // Traces...
                    bool isForecast = computeQuery.Forecast != null;

                    // Compute for trackers --> can be quite different to initial request
                    IEnumerable<TimeSeriesTrackerComputeChange> requestedTimeSeries = ((InputTimeSeriesComputeOptions)computeQuery).TimeSeries.Select(ts => new TimeSeriesTrackerComputeChange(ts, isForecast));
                    // Requested series are reported even if their compute returns null or faults.
                    // Computed series are added later, so a series can appear twice.
                    trackerChanges.AddRange(requestedTimeSeries);

                    // Traces...
                    TraceSource.TraceInformation($"Starting new compute '{this.computeName}' using {this.maxDegreeOfParallelism} parallel tasks");

                    // Trace compute time
                    sw.Start();

                    // Need to force parallelism if we are running from app
                    computeQuery.MaxDegreeOfParallelism = this.maxDegreeOfParallelism;

                    // Deletion applies to every query of this flush, forecasts included.
                    computeQuery.DeletePreviousDataSamples = this.DeleteExistingDataSamples;
                    computeQuery.Progress = new ComputeProgress();

                    // Execute the query
                    ComputeResults queryResult = this.manager.Compute(computeQuery);

                    // Store query result
                    if (queryResult != null)
                    {
                        // A null result is skipped, but its requested series have already been
                        // recorded for the trackers.
                        queryResults.Add(queryResult);

                        // Trace faulted time series
                        foreach (ComputeManagerFaultedTimeSeries faultedTimeSeries in queryResult.FaultedTimeSeries)
                        {
                            // Trace faulted time series error
                            TraceSource.TraceError(StringHelper.FormatCurrentCulture(ExecutionResources.FaultedTimeSeriesError, faultedTimeSeries.Name, faultedTimeSeries.Id, faultedTimeSeries.Exception.Message));

                            // Trace stack
                            TraceSource.TraceException(faultedTimeSeries.Exception);
                        }

                        // Add tracking request. We use what is returned by the computing engines
                        IEnumerable<TimeSeriesTrackerComputeChange> computedTimeSeries = queryResult.ComputedTimeSeries.Select(ts => new TimeSeriesTrackerComputeChange(ts, isForecast));
                        trackerChanges.AddRange(computedTimeSeries);
                    }

                    // Traces...
                    sw.Stop();
                    TraceSource.TraceInformation($"End for compute '{this.computeName}' in {sw.ElapsedMilliseconds} ms");
                    sw.Reset();
                }

                // Store tracker changes
                this.PushTimeSeriesTrackerDependencies(trackerChanges);

                // Trackers are only notified once all queries succeed. If any compute throws,
                // nothing is pushed, and the cleared items are not requeued.
                return queryResults.ToArray();
            }
            finally
            {
                ComputingInProgress = false;
            }
        }

        /// <summary>
        /// Sets the compute dispatcher options.
        /// </summary>
        /// <param name="isRealtime">if set to <c>true</c> [is realtime].</param>
        /// <param name="options">The options.</param>
        public static void SetComputeDispatherOptions(bool isRealtime, InfluxComputeDispatcherOptions options)
        {
            // Both values are static and apply to all dispatchers. The mode takes effect at once,
            // while the options only reach dispatchers created afterwards.
            isRealTimeMode = isRealtime;
            computeDispatcherOptions = options;
        }

        // Push global tracker changes in the trackers engine. The engine will then determine trackers to be launched
        private void PushTimeSeriesTrackerDependencies(IList<TimeSeriesTrackerComputeChange> trackerChanges)
        {
            if (trackerChanges == null)
            {
                throw new ArgumentNullException("trackerChanges");
            }

            this.trackerManager.PushTimeSeriesChanges(trackerChanges);
        }

        /// <summary>
        /// Reads computeItems without locking, so it must only be called while Flush holds the
        /// lock.
        /// </summary>
        private List<ComputeOptionsBase> GetTimeSeriesDispatcherObservedComputes()
        {
            // Create queries for observed computes
            List<ComputeOptionsBase> queries = new List<ComputeOptionsBase>();

            // Get current time stamp
            DateTime now = DateTime.UtcNow;

            List<ComputeItem> realTimeComputeItems = this.computeItems.Where(i => !i.IsForecast).ToList();
            if (realTimeComputeItems.Count > 0)
            {
                DateTime maxEventDate = realTimeComputeItems.Max(i => i.EndTime);
                // This is checked again at flush because the mode can change between append and
                // flush. One late item rejects the whole observed batch.
                if (isRealTimeMode && this.realTimeSecurityLimitOffset != TimeSpan.MaxValue &&
                    maxEventDate > now.Add(this.realTimeSecurityLimitOffset))
                {
                    throw new NotSupportedException($"Computation is not allowed in future ({maxEventDate})");
                }

                // Group time series by (start date, end date)
                IEnumerable<(DateTime StartDate, DateTime EndDate, TimeSeriesBase TimeSeries)> requestedTimeSeriesIntervals = this.computeItems.Where(i => !i.IsForecast).GroupBy(i => i.TimeSeries).Select(g => (g.Min(x => x.StartTime), g.Max(x => x.EndTime), g.Key));

                // All observed series share one query. Each series gets the span from its earliest
                // start to its latest end, so 00:00-01:00 and 03:00-04:00 become 00:00-04:00,
                // including the gap.
                InputTimeSeriesComputeOptions query = new InputTimeSeriesComputeOptions() { ComputeLastIncompletePeriods = false, TimeSeriesDataContainer = this.timeSeriesDataContainer };
                queries.Add(query);

                foreach ((DateTime StartDate, DateTime EndDate, TimeSeriesBase TimeSeries) i in requestedTimeSeriesIntervals)
                {
                    query.TimeSeries.Add(new InputTimeSeriesComputeInterval(i.TimeSeries, i.StartDate, i.EndDate));
                }
            }

            return queries;
        }

        private List<ComputeOptionsBase> GetTimeSeriesDispatcherForecastComputes()
        {
            // Create queries for forecast computes
            List<ComputeOptionsBase> queries = new List<ComputeOptionsBase>();

            // Group time series by interval and output forecast time
            IEnumerable<(DateTime StartDate, DateTime EndDate, DateTime OutputForecastTime, IEnumerable<TimeSeriesBase> TimeSeries)> forecastItems =
                this.computeItems.Where(i => i.IsForecast)
                .GroupBy(i => (i.StartTime, i.EndTime, i.OutputForecastTime)).Select(g => (g.Key.StartTime, g.Key.EndTime, g.Key.OutputForecastTime, g.Select(i => i.TimeSeries)));

            // One query is made per distinct start, end and forecast time. Series with an
            // identical key share a query and are not merged across different intervals.
            foreach (var i in forecastItems)
            {
                // Create forecast dispatcher query
                InputTimeSeriesComputeOptions options = new InputTimeSeriesComputeOptions() { Forecast = new FendaVia.Em2s.TimeSeries.ForecastData.Forecast(i.OutputForecastTime), TimeSeriesDataContainer = this.timeSeriesDataContainer };
                queries.Add(options);

                i.TimeSeries.ForEach(x => options.TimeSeries.Add(new InputTimeSeriesComputeInterval(x, i.StartDate, i.EndDate))); // add time series to request
            }

            return queries;
        }

        /// <summary>
        /// Dispatcher item
        /// </summary>
        private class ComputeItem
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ComputeItem" /> class.
            /// </summary>
            /// <param name="startTime">The start time</param>
            /// <param name="endTime">The end time</param>
            /// <param name="timeSeries">The time series</param>
            /// <param name="outputForecastTime">The output forecast time</param>
            public ComputeItem(DateTime startTime, DateTime endTime, TimeSeriesBase timeSeries, DateTime outputForecastTime)
            {
                this.StartTime = startTime;
                this.EndTime = endTime;
                this.TimeSeries = timeSeries;
                this.OutputForecastTime = outputForecastTime;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="ComputeItem" /> class.
            /// </summary>
            /// <param name="startTime">The start time</param>
            /// <param name="endTime">The end time</param>
            /// <param name="timeSeries">The time series</param>
            public ComputeItem(DateTime startTime, DateTime endTime, TimeSeriesBase timeSeries)
                : this(startTime, endTime, timeSeries, DateTimeHelper.UtcMaxValueInSeconds)
            {
            }

            /// <summary>
            /// the start time
            /// </summary>
            public DateTime StartTime { get; private set; }

            /// <summary>
            /// the end time
            /// </summary>
            public DateTime EndTime { get; private set; }

            /// <summary>
            /// the time series
            /// </summary>
            public TimeSeriesBase TimeSeries { get; private set; }

            /// <summary>
            /// the output forecast time
            /// </summary>
            public DateTime OutputForecastTime { get; private set; }

            /// <summary>
            /// True if item is in forecast mode
            /// </summary>
            public bool IsForecast
            {
                // UtcMaxValueInSeconds is the sentinel the observed constructor sets, so only that
                // exact value means observed.
                get { return this.OutputForecastTime != DateTimeHelper.UtcMaxValueInSeconds; }
            }
        }

        // the progress reporting
        private class ComputeProgress : IProgress
        {
            public void Report(decimal? value, string operation)
            {
                // The value is a fraction: 0.425 prints as 42.5% and 0.05 as 05.0%.
                TraceSource.TraceVerbose("{0:00.0%} {1}", value, operation);
            }
        }
    }
}
