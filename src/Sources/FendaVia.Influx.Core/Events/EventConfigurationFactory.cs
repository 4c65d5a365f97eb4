/*
 * Registers the events of every entity in the store that implements IEventConfiguration, by
 * delegating to the Register extension.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Events;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx;

internal class EventConfigurationFactory : IEntityEventFactory
{
    #region [ Methods ]

    #region Public methods

    /// <inheritdoc />
    public void InitializeEventDependencies(IExecutionEntityStore store, IEntityEventDependencies dependencies)
    {
        store.Entities.OfType<IEventConfiguration>().ForEach(eventConfiguration =>
        {
            // Throws NotSupportedException for unsupported configuration types, which stops the
            // remaining registrations.
            eventConfiguration.Register(dependencies);
        });
    }

    #endregion

    #endregion
}
