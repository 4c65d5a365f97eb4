using FendaVia.Em2s;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// An event with the entity it was raised on.
    /// </summary>
    public class EventWithParentEntity
    {
        public IEventPersistenceInfo Event { get; set; }

        public EntityBase Entity { get; set; }
    }
}
