/*
 * Abstract base for event data generators that holds an id and a localizable name. The
 * IEventDataGenerator members are implemented explicitly and forward to protected abstract
 * methods, so callers reach that subclass logic only through the interface. Subclasses supply the
 * dependency lookup, the processing and the instance lookup.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Events
{
    public abstract class EventDataGenerator : IEventDataGenerator
    {
        private readonly System.Guid id;
        private readonly LocalizableString name;

        public EventDataGenerator(System.Guid id, LocalizableString name)
        {
            ValidationHelper.IsNotNull(name);

            this.id = id;
            this.name = name;
        }

        public System.Guid Id
        {
            get { return this.id; }
        }

        public string Name
        {
            // Reads the localized value on each access rather than caching it.
            get { return this.name.Value; }
        }

        EventDataGeneratorConfiguration IEventDataGenerator.GetTimeSeriesDependencies(IEventManagerConfiguration configuration, IExecutionEntityStore executionStore)
        {
            return this.GetTimeSeriesDependencies(configuration, executionStore);
        }

        void IEventDataGenerator.ProcessData(EventDataGeneratorContext context)
        {
            this.ProcessData(context);
        }

        protected abstract EventDataGeneratorConfiguration GetTimeSeriesDependencies(IEventManagerConfiguration configuration, IExecutionEntityStore executionStore);

        protected abstract void ProcessData(EventDataGeneratorContext context);

        public abstract EventDefinitionInstance GetEventInstanceByDefinition(EventDefinition eventDefinition, EntityBase entity);
    }
}
