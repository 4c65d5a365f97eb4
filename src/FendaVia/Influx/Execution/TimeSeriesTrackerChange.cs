/*
 * Records that one time series changed between a start and an end time, as a value that is fixed
 * once built and is read by the change set and its helper.
 */
using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Execution;

public class TimeSeriesTrackerChange
{
    public TimeSeriesTrackerChange(TimeSeriesBase timeSeries, DateTime startTime, DateTime endTime)
    {
        TimeSeries = timeSeries;
        StartTime = startTime;
        EndTime = endTime;
    }

    public TimeSeriesBase TimeSeries { get; private set; }
    public DateTime StartTime { get; private set; }
    public DateTime EndTime { get; private set; }
}
