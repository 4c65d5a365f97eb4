using System.Collections.Generic;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Represents an influx event engine configuration
    /// </summary>
    public interface IEventManagerConfiguration
    {
        /// <summary>
        /// Gets the event data generator configuration
        /// </summary>
        IReadOnlyList<IEventDataGenerator> Generators { get; }

        /// <summary>
        /// Gets the entity event factory registrations
        /// </summary>
        IReadOnlyList<IEntityEventFactory> EntityEventFactories { get; }

        /// <summary>
        /// Register an event data generator
        /// </summary>
        /// <param name="generator">The event data generator</param>
        void RegisterDataGenerator(IEventDataGenerator generator);

        /// <summary>
        /// Register an entity event factory
        /// </summary>
        /// <param name="factory">The event data generator</param>
        void RegisterEntityEventFactory(IEntityEventFactory factory);

        /// <summary>
        /// Gets a standard event type
        /// </summary>
        /// <param name="eventType">The type of event to get</param>
        /// <returns>Returns the requested event type</returns>
        StandardEventType GetStandardEventType(StandardEventTypes eventType);
    }
}
