using System;

using FendaVia.Influx.Hierarchies;
using FendaVia.Em2s;
using FendaVia.Influx.Client;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Defines the dependencies of an entity event.
    /// </summary>
    public interface IEntityEventDependencies
    {
        /// <summary>
        /// Registers an event definition.
        /// </summary>
        /// <param name="entity">Event entity</param>
        /// <param name="definition">Event definition</param>
        /// <param name="method">Event data method</param>
        /// <param name="sources">Sources of the event</param>
        /// <returns>Instance of event</returns>
        IEventDefinitionInstance RegisterEvent(IEntityBase entity, EventDefinition definition, EntityEventDataMethod method, params TimeSeriesBase[] sources);

        /// <summary>
        /// Register content for client event entity details
        /// </summary>
        /// <param name="eventDefinition">The event definition</param>
        /// <param name="entityType">The type of the entity</param>
        /// <param name="method">The callback to invoke to obtain the entity details content</param>
        void RegisterEventDetailsContent(EventDefinition eventDefinition, Type entityType, Action<IInfluxEntity, Event, EntityDetails> method);

        /// <summary>
        /// Gets the hierarchy service.
        /// </summary>
        IHierarchyService HierarchyService { get; }

        /// <summary>
        /// Gets the influx settings service.
        /// </summary>
        IInfluxSettingsService SettingsService { get; }
    }
}
