namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Define a workflow model to describe the life of an event.
    /// </summary>
    public interface IEventWorkflowManager
    {
        /// <summary>
        /// Gets the event workflow settings.
        /// </summary>
        EventWorkflowSettings GetSettings(IEventDefinitionInstance eventDefinition);

        /// <summary>
        /// Processes an event instance to close it or discard it automatically.
        /// In this case, the event is processed based on event settings and last time occurrence.
        /// </summary>
        /// <param name="event">The event instance</param>
        void ProcessEvent(Event @event);
    }
}
