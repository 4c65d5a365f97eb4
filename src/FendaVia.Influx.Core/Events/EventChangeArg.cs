/*
 * Carries the single event record whose change is being announced to listeners.
 */
using System;

namespace FendaVia.Influx.Events
{
    public class EventChangeArg : EventArgs
    {
        public EventChangeArg(IEventPersistenceInfo @event)
        {
            Event = @event;
        }

        public IEventPersistenceInfo Event { get; }
    }
}
