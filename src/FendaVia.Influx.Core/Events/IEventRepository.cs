using System.Collections.Generic;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Represents the event repository service
    /// </summary>
    public interface IEventRepository
    {
        /// <summary>
        /// Initializes the data generators
        /// </summary>
        /// <param name="dataGenerators">The data generators</param>
        void InitializeDataGenerators(IEnumerable<IEventDataGenerator> dataGenerators);

        /// <summary>
        /// Gets events filtered with query parameters
        /// </summary>
        /// <param name="query">Query parameters</param>
        /// <returns>Returns list of events</returns>
        IEventPersistenceInfo[] Get(EventQuery query);

        /// <summary>
        /// Saves event state
        /// </summary>
        /// <param name="event">List of persisted events</param>
        void Save(IEventPersistenceInfo @event);

        /// <summary>
        /// Deletes event state
        /// </summary>
        /// <param name="event">List of persisted events</param>
        void Delete(IEventPersistenceInfo @event);
    }
}
