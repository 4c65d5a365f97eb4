using FendaVia.Em2s;
using IServiceProvider = FendaVia.Em2s.IServiceProvider;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Metadata;
using FendaVia.Influx.Hierarchies;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Represents the global context of the influx execution
    /// </summary>
    public interface IInfluxContext : IExecutionApplicationModuleStartedContext, IServiceProvider
    {
        /// <summary>
        /// Gets the influx entities store.
        /// </summary>
        IExecutionEntityStore EntityStore { get; }

        /// <summary>
        /// Gets the influx simulation being executed
        /// </summary>
        InfluxExecutionSimulation Simulation { get; }

        /// <summary>
        /// Gets the task manager service
        /// </summary>
        ITaskManager TaskManager { get; }

        /// <summary>
        /// Gets the notification manager service
        /// </summary>
        INotificationManager NotificationManager { get; }

        /// <summary>
        /// Gets the alarm manager service
        /// </summary>
        Em2s.Alarms.IAlarmManager AlarmManager { get; }

        /// <summary>
        /// Gets the execution repository service
        /// </summary>
        IExecutionRepository ExecutionRepository { get; }

        /// <summary>
        /// Gets the time serie compute manager service
        /// </summary>
        IComputeManager TimeSeriesComputeManager { get; }

        /// <summary>
        /// Gets the metadata service
        /// </summary>
        ModelMetadata ModelMetadata { get; }

        /// <summary>
        /// Gets the new layer model execution repository
        /// </summary>
        IModelExecutionRepository ModelExecutionRepository { get; }

        /// <summary>
        /// Gets the event manager
        /// </summary>
        Events.IEventManager EventManager { get; }

        /// <summary>
        /// Gets the hierarchy service
        /// </summary>
        IHierarchyService HierarchyService { get; }

        /// <summary>
        /// Gets the quantity service
        /// </summary>
        IQuantityService QuantityService { get; }

        /// <summary>
        /// Gets the current user id
        /// </summary>
        /// <remarks>The value can be null if the user initiated the current modelExecution is not connected</remarks>
        public string CurrentUserIdentifier { get; }
    }
}
