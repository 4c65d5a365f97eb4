using System;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Represents the events manager service
    /// </summary>
    public interface IEventManager: IService
    {
        /// <summary>
        /// Gets events filtered with query parameters
        /// </summary>
        /// <param name="query">Query parameters</param>
        /// <returns>Returns list of events</returns>
        Event[] Get(EventQuery query);

        /// <summary>
        /// Gets persisted events which matches a criteria
        /// </summary>
        /// <param name="query">Query parameters</param>
        /// <returns>Returns list of events</returns>
        IEventPersistenceInfo[] GetList(EventQuery query);

        /// <summary>
        /// Set an event in another status
        /// </summary>
        /// <param name="event">Event for which change the status</param>
        /// <param name="changeInfo">Informations concerning status change</param>
        void ChangeStatus(Event @event, EventStatusChangeInfo changeInfo);

        /// <summary>
        /// Triggers all events recomputation.
        /// </summary>
        /// <param name="startTime">Date for which event recomputation should be triggered.</param>
        void RecomputeAllEvents(DateTime startTime, DateTime endTime);

        /// <summary>
        /// Gets client event entity details provider for the given event
        /// </summary>
        /// <param name="event">The event</param>
        /// <returns>Returns entity details providers</returns>
        EventContentPoviderRegistration[] GetClientEventEntityDetailsProvider(Event @event);
    }
}
