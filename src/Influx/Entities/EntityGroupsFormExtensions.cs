using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities
{
    public static class EntityGroupsFormExtensions
    {
        /// <summary>
        /// Récupère les séries à copier dans un formulaire d'édition en vue d'un scénario.
        /// </summary>
        /// <param name="entityGroupsForms">Formulaire locaux d'édition.</param>
        /// <returns>Liste des séries.</returns>
        public static IReadOnlyList<TimeSeriesBase> GetSeriesForScenarioCopy(
            this IEnumerable<DataEditForm> entityGroupsForms)
        {
            // Series are flattened in form order with no filtering, so nulls stay and a series
            // returned by two forms appears twice.
            return entityGroupsForms
                .SelectMany(form => form.GetTimeSeriesToCopy()).ToList();
        }
    }
}
