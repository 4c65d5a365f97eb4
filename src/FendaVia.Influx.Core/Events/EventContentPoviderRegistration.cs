/*
 * Binds an entity type and an event definition to a delegate that fills EntityDetails for an
 * event.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Client;
using System;

namespace FendaVia.Influx.Events
{
    public class EventContentPoviderRegistration
    {
        private readonly Action<IInfluxEntity, Event, EntityDetails> method;

        public EventContentPoviderRegistration(Type entityType, EventDefinition eventDefinition, Action<IInfluxEntity, Event, EntityDetails> method)
        {
            EntityType = entityType;
            EventDefinition = eventDefinition;
            this.method = method;
        }

        public Type EntityType { get; private set; }

        public EventDefinition EventDefinition { get; private set; }

        public void PopulateEntityDetails(IInfluxEntity entity, Event @event, EntityDetails entityDetails)
        {
            // Does no matching of its own: the arguments are passed to the delegate unchanged,
            // whatever EntityType and EventDefinition hold.
            method.Invoke(entity, @event, entityDetails);
        }
    }
}
