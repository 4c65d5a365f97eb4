using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Factory of event definition for a given type of entity
    /// </summary>
    public interface IEntityEventFactory
    {
        /// <summary>
        /// Initializes the event factory dependencies
        /// </summary>
        /// <param name="store">The store of entities</param>
        /// <param name="dependencies">Dependencies</param>
        void InitializeEventDependencies(IExecutionEntityStore store, IEntityEventDependencies dependencies);
    }
}
