using System.Collections.Generic;

namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    ///     Represents a raint vent repository service.
    /// </summary>
    public interface IRainEventRepository
    {
        /// <summary>Gets rain events corresponding to a given query.</summary>
        /// <returns>The rains events.</returns>
        IReadOnlyList<RainEvent> GetRainEvents(RainEventQuery query);

        /// <summary>Add or update a rain event.</summary>
        /// <param name="rainEvent">The rain event to save.</param>
        void SaveRainEvent(RainEvent rainEvent);

        /// <summary>Deletes the specified rain event.</summary>
        /// <param name="eventId">The rain event identifier.</param>
        void DeleteRainEvent(long eventId);
    }
}
