using System;
using FendaVia.Influx.Indicators;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    ///     Describes an indicator context for the computation a periodic indicator (i.e over a time range).
    /// </summary>
    public interface IIndicatorPeriodComputationContext : IIndicatorComputationContext
    {
        /// <summary>
        ///     Gets the start time of the period for which the indicator is computed.
        /// </summary>
        DateTime StartTime { get; }

        /// <summary>
        ///     Gets the end time of the period for which the indicator is computed.
        /// </summary>
        DateTime EndTime { get; }

    }
}
