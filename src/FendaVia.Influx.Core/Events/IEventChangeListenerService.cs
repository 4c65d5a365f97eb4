using System;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// The repository calls PushChange, and subscribers are told through EventChanged.
    /// </summary>
    public interface IEventChangeListenerService
    {
        public event EventHandler<EventChangeArg> EventChanged;

        /// <summary>
        /// Repository pushes a change to active service
        /// </summary>
        /// <param name="event">Persisted event</param>
        void PushChange(IEventPersistenceInfo @event);
    }
}
