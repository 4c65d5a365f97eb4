using FendaVia.Em2s;
using FendaVia.Em2s.Core.Common;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Entities
{
    public static class EntitiesHelper
    {
        /// <summary>
        /// Récupère les séries temporelles de tous les descendants d'une entité.
        /// </summary>
        /// <param name="entity">L'entité parent.</param>
        /// <param name="entityStore">Le dépot le mesure à l'execution.</param>
        /// <returns>Une liste de séries temporelles.</returns>
        public static IEnumerable<ITimeSeriesBase> GetDescendantTimeSeries(this EntityBase entity, IExecutionEntityStore entityStore)
        {
            // Null entries from the store are dropped so callers can use each series directly; the
            // filter is deferred and runs again on each enumeration.
            return entityStore.FindDescendant<ITimeSeriesBase>(entity).Where(timeSeries => timeSeries != null);
        }
    }
}
