using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities;

/// <summary>
/// Represents the global control state
/// </summary>
public interface IGlobalControlState : IEntityBase
{
    /// <summary>
    /// Gets the active strategy time series.
    /// </summary>
    /// <value>
    /// The active strategy time series.
    /// </value>
    ScalarTimeSeries ActiveStrategyTimeSeries { get; }
}
