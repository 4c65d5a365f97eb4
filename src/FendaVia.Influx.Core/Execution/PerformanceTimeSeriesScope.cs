using System;
using System.Diagnostics;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Measures the execution time of a task from its creation; <see cref="SaveExecutionTime"/> records the elapsed
    /// seconds in the task's performance time series, at the time the execution started.
    /// </summary>
    public sealed class PerformanceTimeSeriesScope : IDisposable
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        private readonly ScalarTimeSeries performanceTimeSeries;
        private readonly Stopwatch stopwatch;
        private readonly DateTime startTime;

        public PerformanceTimeSeriesScope(ScalarTimeSeries performanceTimeSeries)
        {
            this.performanceTimeSeries = performanceTimeSeries;
            startTime = DateTime.UtcNow;
            stopwatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Gets the time elapsed since the scope started.
        /// </summary>
        public TimeSpan Elapsed => stopwatch.Elapsed;

        /// <summary>
        /// Saves the elapsed time, in seconds, in the performance time series (nothing when the task has none).
        /// </summary>
        public void SaveExecutionTime()
        {
            var elapsedSeconds = stopwatch.Elapsed.TotalSeconds;
            if (performanceTimeSeries?.Source == null)
            {
                return;
            }

            try
            {
                performanceTimeSeries.Source.SaveDataSample(InfluxDataSampleHelper.CreateRaw<double>(startTime, elapsedSeconds, true));
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0,
                    "The execution time of " + performanceTimeSeries.Name + " could not be saved: " + exception.Message);
            }
        }

        public void Dispose()
        {
            stopwatch.Stop();
        }
    }
}
