/*
 * Describes a time series to recompute over a span, marked as forecast or not, and can be built
 * from explicit times, from an input compute interval, or from a computed series and its list of
 * intervals.
 */
using System;
using System.Linq;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Execution;

public class TimeSeriesTrackerComputeChange
{
    public TimeSeriesTrackerComputeChange(TimeSeriesBase timeSeries, DateTime startTime, DateTime endTime, bool isForecast = false)
    {
        TimeSeries = timeSeries;
        StartTime = startTime;
        EndTime = endTime;
        IsForecast = isForecast;
    }

    public TimeSeriesTrackerComputeChange(InputTimeSeriesComputeInterval input, bool isForecast = false)
    {
        TimeSeries = input.TimeSeries;
        StartTime = input.StartTime;
        EndTime = input.EndTime;
        IsForecast = isForecast;
    }

    public TimeSeriesTrackerComputeChange(ComputeManagerComputedTimeSeries input, bool isForecast = false)
    {
        TimeSeries = input.TimeSeries;
        // The span runs from the earliest interval start to the latest interval end, so gaps are
        // covered; intervals 08:00 to 09:00 and 12:00 to 13:00 give 08:00 to 13:00.
        StartTime = input.IntervalsTime.Min(time => time.Start);
        EndTime = input.IntervalsTime.Max(time => time.End);
        IsForecast = isForecast;
    }

    public TimeSeriesBase TimeSeries { get; private set; }
    public DateTime StartTime { get; private set; }
    public DateTime EndTime { get; private set; }
    public bool IsForecast { get; private set; }
}
