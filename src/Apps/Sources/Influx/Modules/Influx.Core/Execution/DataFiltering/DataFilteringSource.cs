/*
 * Base for sources that produce the time intervals, between a start and an end time, over which
 * data passes a filter. DataFilteringScalarTimeSeries is one such source.
 */
namespace FendaVia.Influx.Execution
{
    using System;
    using System.Collections.Generic;
    using FendaVia.Em2s;

    public abstract class DataFilteringSource
    {
        public abstract IEnumerable<FiniteIntervalTime> GetIntervals(DateTime startTime, DateTime endTime);
    }
}
