using System;
using FendaVia.Em2s;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Generator of event data defined on an entity type
    /// </summary>
    public interface IEventDataGenerator
    {
        /// <summary>
        /// Gets the id of the event generator
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets the name of the event data generator
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the time series dependencies of the event data generator
        /// </summary>
        /// <param name="configuration">Engine configuration</param>
        /// <param name="executionStore">Execution store</param>
        /// <returns>Time series dependencies</returns>
        EventDataGeneratorConfiguration GetTimeSeriesDependencies(IEventManagerConfiguration configuration, IExecutionEntityStore executionStore);

        /// <summary>
        /// Processes event data on context information
        /// </summary>
        /// <param name="context">Event data generator context</param>
        void ProcessData(EventDataGeneratorContext context);

        /// <summary>
        /// Loads new event instance definitions from dependencies
        /// </summary>
        /// <param name="eventDefinition">The event definition</param>
        /// <param name="entity">The persisted entity</param>
        /// <returns>Persisted entity</returns>
        EventDefinitionInstance GetEventInstanceByDefinition(EventDefinition eventDefinition, EntityBase entity);
    }
}
