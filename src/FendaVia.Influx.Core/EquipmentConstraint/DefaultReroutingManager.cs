/*
 * Implements IReroutingManager by reporting no reroutings for any start time.
 */
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.EquipmentConstraint;

/// <summary>
/// Default rerouting manager.
/// </summary>
public class DefaultReroutingManager : IReroutingManager
{
    /// <inheritdoc />
    public IEnumerable<Rerouting> Get(DateTime startTime)
    {
        // startTime is not read; each call returns a new empty list.
        return new List<Rerouting>();
    }
}
