using System.Collections.Generic;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Contrat for classes generating a list of PurgeActionByTAble given a list of purgeaction
    /// </summary>
    public interface IPurgeActionsByTableFactory
    {
        /// <summary>
        /// Gets the list of PurgeActionByTAble for a list of purgeaction
        /// </summary>
        /// <param name="allPurgeActions">The list of purgeaction to get actions that will be executed on tables</param>
        /// <returns>The list of PurgeActionByTAble for a list of purgeaction</returns>
        List<PurgeActionsByTable> GetPurgeActionsByTables(List<PurgeAction> allPurgeActions);
    }
}
