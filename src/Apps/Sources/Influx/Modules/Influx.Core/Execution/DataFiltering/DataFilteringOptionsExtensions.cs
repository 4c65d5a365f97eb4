/*
 * Extension helpers that tell a caller whether filtering options restrict results by event type or
 * by source, and that turn the single configured source into a list of time intervals. Source
 * filtering is only reported as active when the query has both a start and an end time, which
 * GetIntervalsFromSource needs as bounds.
 */
namespace FendaVia.Influx.Execution
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Events;
    using FendaVia.Influx.TimeSeries;

    /// <summary>
    /// Defines the <see cref="DataFilteringOptionsExtensions" />
    /// </summary>
    public static class DataFilteringOptionsExtensions
    {
        public static bool HasFilteringOnEventTypes(this DataFilteringOptions options)
        {
            return options.EventTypes.Count > 0;
        }

        public static bool HasFilteringOnSources(this DataFilteringOptions options, EventQuery query)
        {
            return options.Sources.Count > 0 && query.StartTime.HasValue && query.EndTime.HasValue;
        }

        public static IReadOnlyList<FiniteIntervalTime> GetIntervalsFromSource(this DataFilteringOptions options, DateTime startTime, DateTime endTime)
        {
            // Only exactly one source is handled. Its lazy interval sequence is turned into a list
            // with ToList, so the caller gets a fixed result. Zero sources and several sources
            // each throw with a different message.
            if (options.Sources.Count == 1)
            {
                return options.Sources[0].GetIntervals(startTime, endTime).ToList();
            }

            if (options.Sources.Count == 0)
            {
                throw new NotSupportedException("No condition specified");
            }

            throw new NotSupportedException("Multiple conditions not supported");
        }
    }
}
