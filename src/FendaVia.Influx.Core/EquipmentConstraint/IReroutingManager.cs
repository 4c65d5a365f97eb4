using System;
using System.Collections.Generic;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.EquipmentConstraint
{
    /// <summary>
    /// Rerouting manager service interface
    /// </summary>
    public interface IReroutingManager
    {
        /// <summary>
        /// Obtains equipment constraints for the given criteria
        /// </summary>
        /// <param name="startTime">The starting time</param>
        /// <returns>Returns Reroutings</returns>
        IEnumerable<Rerouting> Get(DateTime startTime);
    }
}
