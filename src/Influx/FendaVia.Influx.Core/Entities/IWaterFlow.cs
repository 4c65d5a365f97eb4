using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities;

/// <summary>
/// Represents water flow to and from an entity
/// </summary>
public interface IWaterFlow : IEntityBase
{
    /// <summary>
    /// Outgoing and incoming flow are separate read-only series.
    /// </summary>
    ScalarTimeSeries OutputFlowTimeSeries { get; }

    ScalarTimeSeries IncommingFlowTimeSeries { get; }
}
