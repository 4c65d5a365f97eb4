/*
 * Relays rain event changes: PushChange raises RainEventChanged synchronously with a
 * RainEventChangeArg wrapping the event, and does nothing when there are no subscribers.
 */
using System;

namespace FendaVia.Influx.SpecializedRepositories
{
    public class RainEventChangeListenerService : IRainEventChangeListenerService
    {
        public event EventHandler<RainEventChangeArg> RainEventChanged;

        public void PushChange(RainEvent rainEvent)
        {
            // A handler that throws stops later handlers, and the exception reaches the caller of
            // PushChange.
            RainEventChanged?.Invoke(this, new RainEventChangeArg(rainEvent));
        }
    }

    public class RainEventChangeArg : EventArgs
    {
        public RainEventChangeArg(RainEvent @event)
        {
            Event = @event;
        }

        public RainEvent Event { get; }
    }
}
