using System;
using System.Threading.Tasks;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Basic Events services interface
    /// </summary>
    public interface IEventsService
    {
        /// <summary>
        /// Retrieves a collection of events
        /// </summary>
        /// <param name="query">The query filter.</param>
        /// <param name="entityId">The parent entity on which events are created.</param>
        Task<EventWithParentEntity[]> GetEventsAsync(EventQuery query, Guid? entityId);
    }
}
