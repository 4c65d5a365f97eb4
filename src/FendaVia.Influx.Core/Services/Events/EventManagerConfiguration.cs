namespace FendaVia.Influx.Events
{
    using System.Collections.Generic;
    using FendaVia.Influx.Execution;

    /// <summary>
    /// This class is used by <see cref="DefaultEventManagerConfigurationProvider"/> as 
    /// the default implementation of <see cref="IEventManagerConfiguration"/> interface.
    /// </summary>
    public sealed class EventManagerConfiguration : IEventManagerConfiguration
    {
        private readonly IExecutionEntityStore entityStore;

        private readonly List<IEventDataGenerator> generators = new List<IEventDataGenerator>();

        private readonly List<IEntityEventFactory> entityEventFactories = new List<IEntityEventFactory>();

        /// <summary>
        /// Initializes a new instance of the <see cref="EventManagerConfiguration"/> class.
        /// </summary>
        public EventManagerConfiguration(IExecutionEntityStore entityStore)
        {
            // The built-in generator and factory are always first in their lists; later
            // registrations are appended after them.
            this.RegisterDataGenerator(new EntityEventDataGenerator(this));
            this.RegisterEntityEventFactory(new EventConfigurationFactory());
            this.entityStore = entityStore;
        }

        /// <summary>
        /// Gets the <see cref="IEntityEventFactory"/> list.
        /// </summary>
        /// <value>
        /// The <see cref="IEntityEventFactory"/> list.
        /// </value>
        public IReadOnlyList<IEntityEventFactory> EntityEventFactories => this.entityEventFactories;

        /// <summary>
        /// Gets the list of <see cref="IEventDataGenerator" />.
        /// </summary>
        /// <value>The list of <see cref="IEventDataGenerator" />.</value>
        public IReadOnlyList<IEventDataGenerator> Generators => this.generators;

        /// <summary>
        /// Registers the data generator implementation.
        /// </summary>
        /// <param name="generator">The generator.</param>
        public void RegisterDataGenerator(IEventDataGenerator generator)
        {
            // Nothing checks for duplicates; EventManager builds a dictionary keyed by generator
            // Id, so a repeated Id makes its constructor throw.
            this.generators.Add(generator);
        }

        /// <summary>
        /// Registers the entity event factory.
        /// </summary>
        /// <param name="factory">The factory.</param>
        public void RegisterEntityEventFactory(IEntityEventFactory factory)
        {
            this.entityEventFactories.Add(factory);
        }

        /// <summary>
        /// Looks up the StandardEventTypesConfiguration singleton on every call; nothing is cached
        /// here.
        /// </summary>
        public StandardEventType GetStandardEventType(StandardEventTypes eventType)
        {
            return this.entityStore.GetSingleton<StandardEventTypesConfiguration>()
                .GetStandardEventTypeReference(eventType).Instance;
        }
    }
}
