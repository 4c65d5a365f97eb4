using System.Collections.Generic;

using FendaVia.Influx;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Delegate method for computing event data on an entity
    /// </summary>
    /// <param name="entity">Entity on which compute event data</param>
    /// <param name="context">Compute event data comput context</param>
    /// <returns>Computed event data</returns>
    public delegate IEnumerable<EventData> EntityEventDataMethod(IEntityBase entity, EntityEventDataComputeContext context);
}
