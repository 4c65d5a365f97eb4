/*
 * Records that describe data-coherence checks. Each query pairs one series to validate with
 * trigger series, value conditions and a time window. The aggregated record groups the queries
 * built for one gate around one internal series and carries the window that covers all of them.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using System;

namespace FendaVia.Influx.Entities.Models
{
    internal static partial class GateDataCoherenceModelQuery
    {
        internal sealed record AggregatedGateDataCoherenceValidationQuery
        {
            /// <summary>
            /// All queries needed to validate the datacoherence of the component.
            /// </summary>
            public GateDataCoherenceValidationQuery[] Queries { get; init; }

            /// <summary>
            /// The creator sets this to the same series that every grouped query validates.
            /// </summary>
            internal ScalarTimeSeries InternalSerie { get; init; }

            public DateTime StartTime { get; set; }

            public DateTime EndTime { get; set; }
        }

        internal sealed record GateDataCoherenceValidationQuery
        {
            internal ScalarTimeSeries SerieToValidate { get; init; }

            internal TriggerSerie[] Triggers { get; init; }

            internal Func<double, bool>[] NumericConditions { get; init; }

            internal DateTime StartTime { get; init; }

            internal DateTime EndTime { get; init; }

            internal string Name { get; set; }
        }
    }
}
