/*
 * Fetches one rain event by id through GetRainEvents, giving null when nothing matches and
 * throwing if several rows come back.
 */
using System.Linq;

namespace FendaVia.Influx.SpecializedRepositories
{
    public static class RainEventRepositoryExtensions
    {
        public static RainEvent GetRainEvent(this IRainEventRepository repository, long eventId)
        {
            var query = new RainEventQuery(eventId);
            return repository.GetRainEvents(query).SingleOrDefault();
        }
    }
}
