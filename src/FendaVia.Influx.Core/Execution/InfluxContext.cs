using System.Security.Claims;
using System.Threading;
using FendaVia.Em2s;
using IServiceProvider = FendaVia.Em2s.IServiceProvider;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Events;
using FendaVia.Influx.Hierarchies;
using DateTime = System.DateTime;

namespace FendaVia.Influx.Execution
{
    using Simulation = FendaVia.Em2s.Execution.Simulation;

    /// <summary>
    /// It is the context shared with all application modules. You can cast it to some application module context depending of which processes the calculation.
    /// </summary>
    public sealed class InfluxContext: IInfluxContext, IExecutionApplicationModuleStartedContext, IServiceProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InfluxContext"/> class.
        /// </summary>
        /// <param name="entityStore">The server instance.</param>
        public InfluxContext(IExecutionEntityStore entityStore)
        {
            // Only the entity store is set here. Simulation, TaskManager, Application and the
            // managers stay null until InitializesBeforeRun is called.
            this.entityStore = entityStore;
        }

        /// <summary>
        /// Gets the runtine.
        /// </summary>
        /// <value>The runtime.</value>
        public IExecutionEntityStore EntityStore 
        { 
            get
            {
                return this.entityStore;
            }
        }
        /// <summary>
        /// The server on which the current instance is running.
        /// </summary>
        public ITaskManager TaskManager
        {
            get
            {
                return this.taskManager;
            }
        }
        
        /// <summary>
        /// Gets the runtime configuration.
        /// </summary>
        public InfluxExecutionSimulation Simulation
        {
            get
            {
                return this.simulation;
            }
        }
                
        /// <summary>
        /// Gets the runtime configuration.
        /// </summary>       
        public IExecutionApplication Application
        {
            get
            {
                return this.executionApplication;
            }
        }        
        
        readonly IExecutionEntityStore entityStore;
        InfluxExecutionSimulation simulation;
        ITaskManager taskManager;
        IExecutionApplication executionApplication;
        /// <summary>
        /// Gets the execution context.
        /// </summary>
        /// <value>The execution context.</value>
        public IExecutionRepository ExecutionRepository
        { 
            get
            {
                // This is resolved from the entity store on every read, unlike the managers
                // captured once per step in InitializesBeforeRun.
                return entityStore.GetService<IExecutionRepository>();
            }
        }

        /// <summary>
        /// Gets the time series compute manager.
        /// </summary>
        /// <value>The time series compute manager.</value>
        public IComputeManager TimeSeriesComputeManager
        {
            get
            {
                return entityStore.GetService<IComputeManager>();
            }
        }
        /// <summary>
        /// Gets the notification manager.
        /// </summary>
        /// <value>The notification manager.</value>
        public INotificationManager NotificationManager { get; private set; }
        /// <summary>
        /// Gets the alarm manager.
        /// </summary>
        /// <value>The alarm manager.</value>
        public IAlarmManager AlarmManager { get; private set; }

        /// <summary>
        /// Gets the model runtime context.
        /// </summary>
        /// <value>The model runtime context.</value>
        public IModelExecutionRepository ModelExecutionRepository { get; private set; }
        /// <summary>
        /// Gets the event manager.
        /// </summary>
        /// <value>The event manager.</value>
        public IEventManager EventManager { get; private set; }

        /// <summary>
        /// Gets the usages context.
        /// </summary>
        /// <value>The usages context.</value>
        public IHierarchyService HierarchyService { get; private set; }
        /// <summary>
        /// Gets the indicators context.
        /// </summary>
        /// <value>The indicators context.</value>
        public IQuantityService QuantityService { get; private set; }
        /// <summary>
        /// Returns the current user identifier using the <see cref="Thread.CurrentPrincipal"/> identity name.
        /// </summary>
        public string CurrentUserIdentifier
        {
            get
            {
                var userPrincipal = Thread.CurrentPrincipal as ClaimsPrincipal;
                // Returns an empty string when the thread principal is missing or is not a
                // ClaimsPrincipal. Identity.Name itself may still be null.
                return userPrincipal != null ? userPrincipal.Identity.Name : string.Empty;
            }
        }

        #region Public methods
        /// <summary>
        /// Initializes the context before each calculation time step.
        /// <remarks>This method must be called once per time step before using any method of this instance.</remarks>
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        /// <param name="taskManager">The server instance.</param>
        /// <param name="executionApplication">The application server instance.</param>   
        public void InitializesBeforeRun(InfluxExecutionSimulation simulation, ITaskManager taskManager, IExecutionApplication executionApplication)
        {
            // Each call overwrites the previous step's values, and the services are looked up
            // again each time. Between calls they keep whatever the last step resolved.
            this.simulation = simulation;
            this.executionApplication = executionApplication;
            this.taskManager = taskManager;
            this.NotificationManager = entityStore.GetService<INotificationManager>();
            this.AlarmManager = entityStore.GetService<IAlarmManager>();
            this.ModelExecutionRepository = entityStore.GetService<IModelExecutionRepository>();
            this.EventManager = entityStore.GetService<IEventManager>();
            this.HierarchyService = entityStore.GetService<IHierarchyService>();
            this.QuantityService = entityStore.GetService<IQuantityService>();
        }

        #endregion Public methods

        /// <summary>
        /// Gets the model metadata.
        /// </summary>
        /// <value>The model metadata.</value>
        public ModelMetadata ModelMetadata
        {
            get 
            {
                // Casting null to the interface yields null, so before InitializesBeforeRun this
                // throws NullReferenceException. An application that does not implement
                // IMetadataApplication, or a model that is not a ModelMetadata, gives
                // InvalidCastException.
                return (ModelMetadata)((IMetadataApplication)this.executionApplication).Model;
            }
        }

        IEntityStore IExecutionApplicationModuleStartedContext.EntityStore
        {
            // This goes through the service lookup for IEntityStore rather than returning the
            // entityStore field, so it yields whatever is registered for that type.
            get { return this.GetService<IEntityStore>(); }
        }

        Simulation IExecutionApplicationModuleStartedContext.Simulation
        {
            // This unwraps the Em2s simulation. It throws NullReferenceException before
            // InitializesBeforeRun has set the simulation.
            get { return Simulation.Simulation; }
        }

        /// <summary>
        /// Tries to get the service from the entity store.
        /// </summary>
        /// <param name="serviceType">The type of the service.</param>
        /// <returns>The registered service, or null if it was not registered.</returns>
        public object TryGetService(System.Type serviceType)
        {
            return this.entityStore.TryGetService(serviceType);
        }
    }
}
