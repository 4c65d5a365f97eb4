/*
 * Adds a connector status to the base entity contract.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Connectors;

namespace FendaVia.Influx
{
    public interface IInfluxConnector : IEntityBase
    {
        ConnectorStatus Status { get; }
    }
}
