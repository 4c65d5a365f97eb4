using System.Collections.Generic;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Event severity method
    /// </summary>
    public interface IEventSeverityMethod
    {
        /// <summary>
        /// Compute the event severity based on event to compute and current event datas
        /// </summary>
        /// <param name="event">The event to compute</param>
        /// <param name="eventData">The current event data</param>
        EventSeverity Compute(Event @event, IReadOnlyList<EventData> eventData);
    }
}
