/*
 * Declares a simulation view that exposes only whether it is read-only.
 */
namespace FendaVia.Influx.Simulation
{
    public interface IReadOnlyInfluxSimulation
    {
        bool IsReadOnly { get;  }
    }
}
