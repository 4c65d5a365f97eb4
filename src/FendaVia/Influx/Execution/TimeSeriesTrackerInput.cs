/*
 * Holds the pending changed span for one tracked series, with the forecast flag fixed at
 * construction and the span reset by ClearChanges.
 */
using FendaVia.Em2s.TimeSeries;
using System;

namespace FendaVia.Influx.Execution;

internal class TimeSeriesTrackerInput
{
    public TimeSeriesTrackerInput(TimeSeriesBase timeSeries, bool includeForecast)
    {
        TimeSeries = timeSeries;
        IncludeForecast = includeForecast;
        ClearChanges();
    }

    public TimeSeriesBase TimeSeries { get; }
    public bool HasChanges { get; internal set; }
    public DateTime StartTime { get; internal set; }
    public DateTime EndTime { get; internal set; }
    public bool IncludeForecast { get; }

    public void ClearChanges()
    {
        HasChanges = false;
        // Resetting to an inverted span, start at MaxValue and end at MinValue, goes with
        // HasChanges false; SetValue later replaces both ends instead of widening them.
        StartTime = DateTime.MaxValue;
        EndTime = DateTime.MinValue;
    }

    public void SetValue(DateTime startTime, DateTime endTime)
    {
        HasChanges = true;
        StartTime = startTime;
        EndTime = endTime;
    }
}
