/*
 * Raises EventChanged with the pushed event record wrapped in an EventChangeArg, sending nothing
 * when no handler is subscribed.
 */
using System;

namespace FendaVia.Influx.Events
{
    public class EventChangeListenerService : IEventChangeListenerService
    {
        public event EventHandler<EventChangeArg> EventChanged;
        public void PushChange(IEventPersistenceInfo @event)
        {
            if (EventChanged != null)
                EventChanged(this, new EventChangeArg(@event));
        }
    }
}
