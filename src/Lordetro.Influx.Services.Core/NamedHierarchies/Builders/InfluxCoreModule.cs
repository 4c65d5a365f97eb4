/*
 * Wires the core module into the application lifecycle: it registers services, entity types,
 * hierarchies, data sources, permissions and scheduled tasks, and starts and stops runtime
 * services. Setup and OnInitialize run registrations only. OnInitialize also loads
 * EntityModel.config into the entityModelConfiguration field, and Starting later reads that field
 * to add indicators, so the configuration must be loaded before Starting for those indicators to
 * exist. Starting builds tasks, hierarchies and entity wrappers from the loaded entity store.
 * Started resets and clears runtime state and then starts the task manager and custom services,
 * which Closing and OnApplicationShutdown stop again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using FendaVia.Em2s;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.ComputeMethods.Calculator;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Connectors.Em2sWebApi;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.AutoConfigurators;
using FendaVia.Influx.Client;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Configuration.Export;
using FendaVia.Influx.Configuration.Providers;
using FendaVia.Influx.DataConnectors;
using FendaVia.Influx.DataServices;
using FendaVia.Influx.Em2sExtensions;
using FendaVia.Influx.Em2sExtensions.DataSources;
using FendaVia.Influx.Em2sExtensions.Hierarchies;
using FendaVia.Influx.Em2sExtensions.Lifecycle;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Entities.CatchpitInlet;
using FendaVia.Influx.Entities.EntitiesExtentions;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Entities.Models.DataCoherenceModels;
using FendaVia.Influx.Entities.Validators;
using FendaVia.Influx.EquipmentConstraint;
using FendaVia.Influx.Events;
using FendaVia.Influx.Events.CatchpitInlet;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.HydraulicEvent;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.Initialization;
using FendaVia.Influx.Middlewares;
using FendaVia.Influx.Module;
using FendaVia.Influx.Operation;
using FendaVia.Influx.PublicationService;
using FendaVia.Influx.Search;
using FendaVia.Influx.Security;
using FendaVia.Influx.Services;
using FendaVia.Influx.Sewer;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Spatial.Mesh;
using FendaVia.Influx.SpecializedRepositories;
using FendaVia.Influx.Tags;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.TimeSeries.ForecastTimeSeries;
using FendaVia.Influx.TimeSeries.SpatialToSpatial;
using FendaVia.Influx.Users;
using FendaVia.Influx.Utils.FutureTime;
using Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Shared;
using Lordetro.Em2s.Application;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Configurator;
using Lordetro.Em2s.Application.DataSources;
using Lordetro.Em2s.Application.Entities;
using Lordetro.Em2s.Application.Entities.Quantity;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.Menu;
using Lordetro.Em2s.Application.MessageBus;
using Lordetro.Em2s.Application.Publication;
using Lordetro.Em2s.Application.Reporting.Dynamic;
using Lordetro.Em2s.Application.Search;
using Lordetro.Em2s.Application.Settings;
using Lordetro.Em2s.Application.Shell;
using Lordetro.Em2s.Application.TimeSeries;
using Lordetro.Em2s.Application.UserSettings;
using Lordetro.Em2s.Configuration.Services;
using DefaultOfflineSimulationConfigurationManager =
    FendaVia.Influx.OfflineSimulation.DefaultOfflineSimulationConfigurationManager;
using IEntityStore = FendaVia.Em2s.Execution.IEntityStore;
using IHierarchyService = FendaVia.Influx.Hierarchies.IHierarchyService;
using HierarchyService = FendaVia.Influx.Hierarchies.HierarchyService;
using IServiceProvider = FendaVia.Em2s.IServiceProvider;
using UDScalarTimeSeriesDataSource = FendaVia.Influx.Client.UDScalarTimeSeriesDataSource;
using InstantIndicatorIntervalDataSource = FendaVia.Influx.Em2sExtensions.DataSources.InstantIndicatorIntervalDataSource;
using ScalarTimeSeriesIntervalDataSource = FendaVia.Influx.Em2sExtensions.DataSources.ScalarTimeSeriesIntervalDataSource;
using ReturnPeriod = FendaVia.Influx.Entities.ReturnPeriod;

namespace FendaVia.Influx
{
    /// <summary>
    /// Excluded from code coverage measurement; the class consists of registration and lifecycle
    /// wiring that resolves services from the host.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class InfluxCoreModule : InfluxModule
    {
        /// <summary>
        /// Holds the entity model parsed from EntityModel.config; it stays null when that file does
        /// not exist. LoadEntityModelConfiguration writes it during the Configurator callback of
        /// OnInitialize, the two RegisterEntityModel methods read it there, and Starting passes it
        /// to RegisterIndicators, which accepts null.
        /// </summary>
        private ApplicationConfiguration.EntityModelConfiguration entityModelConfiguration;

        #region Setup

        /// <summary>
        /// Registers services for the configuration application, as opposed to the execution
        /// application handled by the other Setup overload.
        /// </summary>
        public override void Setup(ConfigurationApplicationModuleSetup setup)
        {
            base.Setup(setup);

            // These plain service registrations cover the save-changes context, the forecast SQL
            // repository factory and the configuration composer; OnConfigurationApplicationReady
            // later resolves IConfigurationComposer to attach settings to entity types.
            setup.RegisterService<IInfluxEntitySaveChangesContextFactory, InfluxEntitySaveChangesContextFactory>();
            setup.RegisterService<FendaVia.Em2s.TimeSeries.Sql.IInfluxForecastsSqlRepositoryFactory, FendaVia.Em2s.TimeSeries.Sql.InfluxForecastsSqlRepositoryFactory>();
            setup.RegisterService<IConfigurationComposer, ConfigurationComposer>();

            // Hierarchy grouping and the catchment and configuration import services are fully
            // qualified, so these interfaces come from the Influx namespaces and not from
            // same-named types in other imported namespaces.
            setup.RegisterService<FendaVia.Influx.Em2sExtensions.Hierarchies.IHierarchyGroupProvider, FendaVia.Influx.Em2sExtensions.Hierarchies.HierarchyGroupProvider>();
            setup.RegisterService<FendaVia.Influx.Entities.ICatchmentImportService, FendaVia.Influx.Entities.CatchmentImportService>();
            setup.RegisterService<FendaVia.Influx.Configuration.IConfigurationImportService, FendaVia.Influx.Configuration.ConfigurationImportService>();
        
            // Adds time series configuration checks to the validators run against configuration
            // versions.
            setup.RegisterConfigurationVersionValidator<FendaVia.Influx.TimeSeries.TimeSeriesConfigurationValidator>();
        }

        /// <summary>
        /// Registers services for the execution application. Almost every service goes through
        /// RegisterEntityStoreService; only IUserPreferencesManager and IUserNameProvider use
        /// RegisterService. Starting, Started, Closing and the private helpers resolve many of
        /// these interfaces, so removing a registration here breaks those lifecycle steps.
        /// </summary>
        public override void Setup(ExecutionApplicationModuleSetup setup)
        {
            base.Setup(setup);
            #region Entity Store services

            // Time series storage and container management; the tracker manager and repository
            // registered below are handed to every model task built in ScheduleTasks.
            setup.RegisterEntityStoreService<ITimeSeriesInstanceRepository, SqlTimeSeriesInstanceRepository>();
            setup.RegisterEntityStoreService<ITimeSeriesByDataContainerRepository, TimeSeriesByDataContainerRepository>();
            setup.RegisterEntityStoreService<IInfluxTimeSeriesDataContainerManager, InfluxTimeSeriesDataContainerManager>();
            setup.RegisterEntityStoreService<IRainEventChangeListenerService, RainEventChangeListenerService>();
            setup.RegisterEntityStoreService<IRainEventRepository, RainEventRepository>();
            setup.RegisterEntityStoreService<IAsyncFileProcessor, AsyncFileProcessor>();
            setup.RegisterEntityStoreService<IClientTimeNotificationService, ClientTimeNotificationService>();
            setup.RegisterEntityStoreService<IEventManager, EventManager>();
            setup.RegisterEntityStoreService<ISpatialWmsRasterLayerService, SpatialWmsRasterLayerService>();
            setup.RegisterEntityStoreService<ITimeSeriesTrackerManager, TimeSeriesTrackerManager>();
            setup.RegisterEntityStoreService<ITimeSeriesTrackerRepository, TimeSeriesTrackerRepository>();
            setup.RegisterEntityStoreService<IInfluxUserPreferencesRepository, InfluxUserPreferencesRepository>();
            setup.RegisterEntityStoreService<ISpecializedRepositoriesFactory, SpecializedRepositoriesFactory>();
            // InitializeEntities downcasts the resolved IExecutionEntityStore to
            // ExecutionEntityStore to call InitializesBeforeRun; with another implementation here
            // that call is silently skipped.
            setup.RegisterEntityStoreService<IExecutionEntityStore, ExecutionEntityStore>();
            setup.RegisterEntityStoreService<IUserDataValidationManager, UserDataValidationManager>();
            // IHierarchyService is aliased to the Influx hierarchy service; Starting uses it to
            // register the Default, System, Rain and SewageSystem hierarchies. Custom hierarchies
            // use the separate FendaVia.Em2s.Hierarchies.IHierarchyService instead.
            setup.RegisterEntityStoreService<IHierarchyService, HierarchyService>();
            // NotificationManager is passed together with IAlarmManager to
            // AlarmHelper.PushNotification in Started after alarms are cleared.
            setup.RegisterEntityStoreService<INotificationManager, NotificationManager>();
            setup.RegisterEntityStoreService<IAlarmListener, AlarmListener>();
            // ComputeDispatcherFactory is also added in OnInitialize as a transient
            // IComputeDispatcherSessionFactory, so one class serves both interfaces.
            setup.RegisterEntityStoreService<IComputeDispatcherFactory, ComputeDispatcherFactory>();
            setup.RegisterEntityStoreService<IInfluxSettingsService, InfluxSettingsService>();
            // Started and OnVersionStarting cast the resolved IInfluxContext to InfluxContext, so
            // replacing this implementation would make those casts throw InvalidCastException.
            setup.RegisterEntityStoreService<IInfluxContext, InfluxContext>();
            setup.RegisterEntityStoreService<IExecutionEntityMetadata, ExecutionEntityMetadata>();
            setup.RegisterEntityStoreService<IEntityExtraInformationsService, EntityExtraInformationsService>();
            setup.RegisterEntityStoreService<IPurgeTimeSeriesRepository, PurgeTimeSeriesRepository>();
            setup.RegisterEntityStoreService<IPurgeActionsByTableFactory, PurgeActionsByTableFactory>();
            setup.RegisterEntityStoreService<IModelExecutionRepository, ModelExecutionRepository>();
            setup.RegisterEntityStoreService<FendaVia.Influx.Execution.IQuantityService, QuantityService>();

            setup.RegisterEntityStoreService<ISynopticManager, SynopticManager>();

            setup.RegisterEntityStoreService<IEventChangeListenerService, EventChangeListenerService>();
            setup.RegisterEntityStoreService<IEventRepository, SqlEventRepository>();

            // Starting resolves this configuration to register the catchpit inlet event factory,
            // so it must be available before the startup sequence reaches that step.
            setup.RegisterEntityStoreService<IEventManagerConfiguration, EventManagerConfiguration>();
            setup.RegisterEntityStoreService<IEventWorkflowManager, EventWorkflowManager>();
            setup.RegisterEntityStoreService<IEventsService, EventsService>();
            setup.RegisterEntityStoreService<IClientTimeZoneService, ClientTimeZoneService>();
            setup.RegisterEntityStoreService<ICombinedTimesSeriesRegistrationService, CombinedTimesSeriesRegistrationService>();
            setup.RegisterEntityStoreService<IFutureFallbackTimeSeriesService, FutureFallbackTimeSeriesService>();
            setup.RegisterEntityStoreService<IFutureTimeService, FutureTimeService>();

            // RegisterIndicators resolves the indicator manager to add built-in and
            // configuration-defined indicator factories.
            setup.RegisterEntityStoreService<IIndicatorManager, IndicatorManager>();
            setup.RegisterEntityStoreService<IInstantIndicatorComputer, InstantIndicatorComputer>();
            setup.RegisterEntityStoreService<IScalarIndicatorComputer, ScalarIndicatorComputer>();

            // Started uses IClientService to register the waste water treatment plant composer.
            setup.RegisterEntityStoreService<IClientService, ClientService>();
            setup.RegisterEntityStoreService<IUnitsManager, UnitsManager>();
            setup.RegisterEntityStoreService<IClientDoubleNamedValueConverter, ClientDoubleNamedValueConverter>();
            setup.RegisterEntityStoreService<IClientTableValueConverter, ClientTableValueConverter>();

            // AccessFilter is the implementation behind hierarchy rights filtering.
            setup.RegisterEntityStoreService<IHierarchyRightsFilter, AccessFilter>();
            setup.RegisterEntityStoreService<IDocumentManager, DocumentManager>();
            setup.RegisterEntityStoreService<IDocumentRepository, DocumentRepository>();

            #endregion
            // Registered with RegisterService rather than as entity store services.
            setup.RegisterService<IUserPreferencesManager, UDUserPreferencesManager>();
            setup.RegisterService<IUserNameProvider, UserNameProvider>();

            setup.RegisterEntityStoreService<IExtendedFormattedDataSampleConverter, UDFormattedDataSampleConverter>();
            setup.RegisterEntityStoreService<OfflineSimulation.IOfflineFormattedDataSampleConverter, OfflineSimulation.OfflineFormattedDataSampleConverter>();
            setup.RegisterEntityStoreService<IUDHierarchyService, UDHierarchyService>();
            // The registration service collects tasks in ScheduleTasks during Starting; the task
            // manager is started in Started or OnVersionStarting and stopped in Closing.
            setup.RegisterEntityStoreService<ITaskRegistrationService, TaskRegistrationService>();
            setup.RegisterEntityStoreService<ITaskManager, TaskManager>();
            setup.RegisterEntityStoreService<ISmsService, AllMySmsService>();
            setup.RegisterEntityStoreService<ISewerLongitudinalProfileService, SewerLongitudinalProfileService>();
            setup.RegisterEntityStoreService<ITimeSeriesOperationsService, TimeSeriesOperationsService>();
            // Starting registers six service types with this manager, Started calls StartAll, and
            // Closing and OnApplicationShutdown call StopAll.
            setup.RegisterEntityStoreService<ICustomServicesManager, CustomServicesManager>();
            setup.RegisterEntityStoreService<IDataAdminService, DataAdminService>();
            setup.RegisterEntityStoreService<FendaVia.Influx.DataScience.INetCDFService, FendaVia.Influx.DataScience.NetCDFService>();
            setup.RegisterEntityStoreService<ICustomEntityHierarchyNameResolver, CustomEntityHierarchyNameResolver>();
            setup.RegisterEntityStoreService<IFormatterRegistrationService, FormatterRegistrationService>();
            setup.RegisterEntityStoreService<IHydraulicEventRepository, HydraulicEventRepository>();
            setup.RegisterEntityStoreService<IHydraulicEventManager, HydraulicEventManager>();
            // RegisterConfigurationExport fills this manager with per-entity export definitions
            // during Starting.
            setup.RegisterEntityStoreService<IConfigurationExportManager, ConfigurationExportManager>();
            setup.RegisterEntityStoreService<IFluxDiagramRepository, FluxDiagramRepository>();
            setup.RegisterEntityStoreService<IFluxDiagramManager, FluxDiagramManager>();
        }

        #endregion

        #region Starting

        /// <summary>
        /// Runs the startup sequence on the loaded entity store. The context is passed wherever the
        /// aliased FendaVia.Em2s.IServiceProvider is expected, so helpers resolve services from it
        /// directly. Registries are filled first, tasks are scheduled, custom services are
        /// registered, entities are initialized, the four standard hierarchies are registered, and
        /// simulation initialization of entities runs last.
        /// </summary>
        public override void Starting(IExecutionApplicationModuleStartingContext context)
        {
            base.Starting(context);

            // These three services are resolved once and reused by InitializeEntities and the
            // hierarchy registrations further down.
            IExecutionEntityStore executionEntityStore = context.GetService<IExecutionEntityStore>();
            IModelMetadata modelMetadata = context.GetService<IModelMetadata>();
            IHierarchyService hierarchyService = context.GetService<IHierarchyService>();

            // Reads the entityModelConfiguration field set during OnInitialize; when
            // EntityModel.config was absent the field is null and only the three built-in
            // indicator factories are registered.
            RegisterIndicators(context, entityModelConfiguration);

            RegisterHierarchyGroups(context);
            RegisterEntityExtraInformation(context);
            RegisterConfigurationExport(context);
            
            // Tasks are built from the entities currently in context.EntityStore, so entities
            // added later are not scheduled by this call.
            ScheduleTasks(context, context.EntityStore);

            // Six services are registered as custom services; StartAll in Started starts them and
            // StopAll stops them at shutdown, so a service left out of this chain is never started
            // or stopped by the module.
            context.GetService<ICustomServicesManager>().RegisterCustomService<IEventManager>()
                .RegisterCustomService<IClientTimeNotificationService>()
                .RegisterCustomService<ISpatialWmsRasterLayerService>()
                .RegisterCustomService<ITimeSeriesTrackerManager>()
                .RegisterCustomService<IAsyncFileProcessor>()
                .RegisterCustomService<IInfluxSimulationManager>();

            // Adds a CatchpitInletEvent instance as a factory for entity events.
            context.GetService<IEventManagerConfiguration>().RegisterEntityEventFactory(
                new CatchpitInletEvent());

            // Runs InitializeEntities so that execution store preparation, rain settings and
            // catchment wrappers are in place before the hierarchies below and the simulation
            // initialization step.
            InitializeEntities(context, executionEntityStore);

            // The Default hierarchy is built over the execution entity store, while System, Rain
            // and SewageSystem use context.EntityStore; System also receives the model metadata.
            hierarchyService.RegisterHierarchy(StandardHierarchies.Default, new DefaultHierarchyBuilder(executionEntityStore));
            hierarchyService.RegisterHierarchy(StandardHierarchies.System, new SystemHierarchyBuilder(context.EntityStore, modelMetadata));
            hierarchyService.RegisterHierarchy(StandardHierarchies.Rain, new RainHierarchyBuilder(context.EntityStore));          
            hierarchyService.RegisterHierarchy(StandardHierarchies.SewageSystem, new SewageSystemHierarchyBuilder(context.EntityStore));

            // Fully qualified because IServiceProvider is aliased in this file to the
            // FendaVia.Em2s interface.
            System.IServiceProvider serviceProvider = context.GetService<System.IServiceProvider>();
            // One initialization context is created and shared by every entity that implements
            // ISimulationInitialization, each of which is called in turn.
            var initializationContext = new SimulationInitializationContext(context.EntityStore, serviceProvider);
            context.EntityStore.Entities.OfType<ISimulationInitialization>().ForEach(entity =>
            {
                entity.InitializeSimulation(initializationContext);
            });
        }

        /// <summary>
        /// Prepares entity state before execution: runs the concrete store's pre-run
        /// initialization, configures enabled rain settings, and adds client wrappers for catchment
        /// collections.
        /// </summary>
        private static void InitializeEntities(IExecutionApplicationModuleStartingContext context,
            IExecutionEntityStore executionEntityStore)
        {
            // The pattern match means only the concrete ExecutionEntityStore gets
            // InitializesBeforeRun; any other implementation skips it without error.
            if (executionEntityStore is ExecutionEntityStore executionEntityStoreEx)
            {
                executionEntityStoreEx.InitializesBeforeRun();
            }

            // init rainsetting
            IReadOnlyList<RainGauge> rainGauges = context.EntityStore.GetEntities<RainGauge>();
            // Each RainArea's attached RainSetting is read, and only those with Enable true are
            // initialized with the complete list of rain gauges; for example two rain areas with
            // one enabled setting produce a single InitializeConfiguration call.
            context.EntityStore.GetEntities<RainArea>().Select(e => e.GetAttachedProperty<RainSetting>())
                .Where(e => e.Enable).ForEach(e => e.InitializeConfiguration(rainGauges));

            // For every CatchmentCollection in the execution store, a ClientCatchmentCollection is
            // built from the collection and its sub-catchments found among all entities of
            // context.EntityStore, and these wrappers are added to the execution store.
            executionEntityStore.AddEntities(executionEntityStore.GetEntities<CatchmentCollection>().Select(
                c => new ClientCatchmentCollection(c, c.GetSubCatchments(context.EntityStore.Entities))));
        }

        #endregion

        #region Started

        /// <summary>
        /// Brings the started runtime into a usable state: resets the simulation, initializes
        /// validation, registers a composer, clears and republishes alarms, starts scheduling
        /// outside simulation mode, and finally starts custom services.
        /// </summary>
        public override void Started(IExecutionApplicationModuleStartedContext context)
        {
            base.Started(context);

            // When the entity store is not loaded, nothing below runs, including alarm clearing,
            // task start and StartAll.
            if (!context.EntityStore.IsLoaded)
            {
                return;
            }

            // Reset simulation id
            InfluxAsyncQueryOptions.SetSimulation(null);

            // Initializes user data validation before any task is started further down.
            IUserDataValidationManager udValidationManager = context.GetService<IUserDataValidationManager>();
            udValidationManager.Initialize();

            // Register composer for waste water treatment plant entity
            context.GetService<IClientService>().RegisterComposer<WasteWaterTreatmentPlant>(new WasteWaterTreatmentPlantEntityExtensions());

            // Clear alarms
            INotificationManager notificationManager = context.GetService<INotificationManager>();            
            // Alarm manager and notification manager are resolved here because PushNotification
            // needs both after the clear.
            IAlarmManager alarmManager = context.GetService<IAlarmManager>();

            // Clears every alarm for the current simulation id before notifications are pushed, so
            // the push step works on the cleared state.
            AlarmHelper.ClearAllAlarms(context.EntityStore.Simulation.Id);

            AlarmHelper.PushNotification(alarmManager, notificationManager);

            // In Simulation instance mode the task manager is not started and InfluxContext is not
            // initialized; StartAll below still runs in every mode.
            if (InfluxEnvironment.InstanceMode != ApplicationInstanceMode.Simulation)
            {
                // The task manager is resolved even when schedulers are disabled, because
                // InfluxContext receives it as an argument.
                var taskManager = context.GetService<ITaskManager>();
                // Start execution
                if (!InfluxEnvironment.ApplicationConfiguration.ExecutionInstance.DisableSchedulers)
                {
                    taskManager.Start();
                }

                // Register current execution
                InfluxExecutionSimulation executionSimulation =
                    InfluxExecutionSimulation.CreateOnline(context.EntityStore.Simulation);
                // InfluxContext is initialized with an online execution simulation built from the
                // store's simulation, even when the scheduler flag kept the task manager stopped.
                IExecutionApplication executionApplication = context.GetService<IExecutionApplication>();
                ((InfluxContext)context.GetService<IInfluxContext>()).InitializesBeforeRun(executionSimulation, taskManager, executionApplication);
            }
            
            // Custom services start last, after the context initialization and task manager start
            // above.
            context.GetService<ICustomServicesManager>().StartAll();
        }

        /// <summary>
        /// Repeats the non-simulation part of Started for a runtime version that is starting,
        /// resolving services through context.ServiceProvider; unlike Started it has no
        /// instance-mode check and no loaded-store check.
        /// </summary>
        protected override void OnVersionStarting(RuntimeVersionStartingContext context)
        {
            base.OnVersionStarting(context);

            // The task manager is started only when DisableSchedulers is false, but it is still
            // passed to InfluxContext below.
            var taskManager = context.ServiceProvider.GetService<ITaskManager>();
            // Start execution
            if (!InfluxEnvironment.ApplicationConfiguration.ExecutionInstance.DisableSchedulers)
            {
                taskManager.Start();
            }

            // Register current execution
            InfluxExecutionSimulation executionSimulation =
                InfluxExecutionSimulation.CreateOnline(context.EntityStore.Simulation);
            // As in Started, the resolved IInfluxContext must be an InfluxContext or the cast
            // throws.
            IExecutionApplication executionApplication = context.ServiceProvider.GetService<IExecutionApplication>();
            ((InfluxContext)context.ServiceProvider.GetService<IInfluxContext>()).InitializesBeforeRun(executionSimulation,taskManager, executionApplication);
        }

        /// <summary>
        /// After the runtime has started, registers hierarchies and node filters for every
        /// CustomHierarchy entity, then forces integral computation to use seconds.
        /// </summary>
        protected override async Task OnRuntimeStartedAsync(RuntimeStartedContext context)
        {
            await base.OnRuntimeStartedAsync(context);
            // Add custom hierarchies
            RegisterCustomHierarchies(context);
            // Filters are registered after the custom hierarchy builders, keyed by each custom
            // hierarchy's Mnemonic.
            RegisterCustomHierarchiesFilters(context);

            // Overrides the computation option on the shared options instance so later integral
            // computations use seconds.
            ForceIntegralInSecondsOption(context.ServiceProvider);
        }

        #endregion

        #region Closing

        /// <summary>
        /// Stops custom services and the task manager, then clears custom event definition
        /// registrations for user event configurations and for system event configurations that
        /// carry conditions.
        /// </summary>
        public override void Closing(IExecutionApplicationModuleClosingContext context)
        {
            base.Closing(context);

            // stop service
            context.GetService<ICustomServicesManager>().StopAll();

            // stop execution
            context.GetService<ITaskManager>().Stop();

            // Collects the ids whose event definitions must be unregistered; the list may stay
            // empty, in which case an empty list is passed on.
            var alarmsIdToClear = new List<Guid>();
            foreach (IEventConfiguration eventConfiguration in context.GetService<IExecutionEntityStore>().Entities.OfType<IEventConfiguration>())
            {
                // The as cast yields null for configurations that are not EventConfiguration,
                // which the condition below relies on.
                EventConfiguration systemEventConfiguration = eventConfiguration as EventConfiguration;

                // A UserEventConfiguration is always included; a system EventConfiguration is
                // included only with at least one condition. For example a system configuration
                // with two conditions is cleared, while one with zero conditions is kept.
                if (eventConfiguration is UserEventConfiguration ||
                    (systemEventConfiguration != null && systemEventConfiguration.Conditions.Count > 0))
                {
                    alarmsIdToClear.Add(eventConfiguration.Id);
                }
            }

            // Passes the collected ids to the static registry in one call after the loop.
            EventDefinition.ClearCustomEventDefinitionRegistration(alarmsIdToClear);
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Declares every Influx permission, defines two extra profiles, and grants permission sets
        /// to the default, system administrator and configurator profiles.
        /// </summary>
        protected override void OnConfigureAuthorization(IAuthorizationConfigurationContext context)
        {
            base.OnConfigureAuthorization(context);

            // Declare permissions
            foreach (var profilePermission in InfluxHierarchicalPermissions.PermissionsList)
            {
                // Every entry of InfluxHierarchicalPermissions.PermissionsList is registered
                // before the profiles and grants below refer to permissions.
                context.RegisterPermission(profilePermission);
            }

            // Each profile id is the enum name from ToString; EventsManager gets one permission,
            // StrategyManager gets five scenario and control permissions.
            context.AddProfile(InfluxProfiles.EventsManager.ToString(), LocalizableString.FromResource(typeof(SecurityUIResources), nameof(SecurityUIResources.EventsManager)), new []{ InfluxHierarchicalPermissions.EventsManagerPermission });
            context.AddProfile(InfluxProfiles.StrategyManager.ToString(), LocalizableString.FromResource(typeof(SecurityUIResources), nameof(SecurityUIResources.StrategyManager)), new []{ InfluxHierarchicalPermissions.GlobalControlManager, InfluxHierarchicalPermissions.PredefinedScenarioManager, InfluxHierarchicalPermissions.OperatorScenarioManager, InfluxHierarchicalPermissions.PredefinedScenarioApply, InfluxHierarchicalPermissions.OperatorScenarioApply });

            // The default profile receives eleven view and operation permissions, none of them
            // manager permissions.
            context.GrantPermissionsForProfile(PlatformProfiles.DefaultProfile,
                // Permission common for all projects            
                                                   PlatformHierarchicalPermissions.WorkspaceAccess,                                             
                                                   InfluxHierarchicalPermissions.EcpView,                                                  
                                                   InfluxHierarchicalPermissions.EquipmentConstraintsView,                                             
                                                   InfluxHierarchicalPermissions.EventsViewer,                                                
                                                   InfluxHierarchicalPermissions.Operation,                                                
                                                   InfluxHierarchicalPermissions.RainFallView,                                                
                                                   InfluxHierarchicalPermissions.ReportsViewer,                                                
                                                   InfluxHierarchicalPermissions.SensorsViewer,                                                
                                                   InfluxHierarchicalPermissions.ScenarioViewer,                                                               
                                                   InfluxHierarchicalPermissions.Alarms,
                                                   InfluxHierarchicalPermissions.CatchpitInletViewer);

            // The system administrator receives the eleven default permissions plus
            // EventsManagerPermission, ReportsManager and SandreExport, fourteen in all.
            context.GrantPermissionsForProfile(PlatformProfiles.SystemAdministrator,
                // Permission common for all projects                                           
                                                    PlatformHierarchicalPermissions.WorkspaceAccess,
                                                    InfluxHierarchicalPermissions.Alarms,
                                                    InfluxHierarchicalPermissions.CatchpitInletViewer,
                                                    InfluxHierarchicalPermissions.EcpView,                                                    
                                                    InfluxHierarchicalPermissions.EquipmentConstraintsView,                                                                                      
                                                    InfluxHierarchicalPermissions.EventsManagerPermission,
                                                    InfluxHierarchicalPermissions.EventsViewer,                                                    
                                                    InfluxHierarchicalPermissions.Operation,                                                    
                                                    InfluxHierarchicalPermissions.RainFallView,
                                                    InfluxHierarchicalPermissions.ReportsManager,
                                                    InfluxHierarchicalPermissions.ReportsViewer,
                                                    InfluxHierarchicalPermissions.SandreExport,
                                                    InfluxHierarchicalPermissions.ScenarioViewer,
                                                    InfluxHierarchicalPermissions.SensorsViewer);

            // The configurator profile receives workspace access and four manager permissions
            // only, without the viewer permissions granted to the other two profiles.
            context.GrantPermissionsForProfile(PlatformProfiles.Configurator,
                // Permissions common for all projects
                                                   PlatformHierarchicalPermissions.WorkspaceAccess,                                                   
                                                   InfluxHierarchicalPermissions.ReportsManager,
                                                   InfluxHierarchicalPermissions.SynopticManager,
                                                   InfluxHierarchicalPermissions.FluxDiagramManager,
                                                   InfluxHierarchicalPermissions.Worksites);

        }

        /// <summary>
        /// When the configuration application is ready, completes the global settings singleton of
        /// the current configuration version with all registered global settings, and attaches
        /// continuity and volume threshold settings to entity types.
        /// </summary>
        protected override void OnConfigurationApplicationReady(ConfigurationApplicationStartedContext context)
        {
            base.OnConfigurationApplicationReady(context);

            // Register attached settings
            IConfigurationRepository configurationRepository = context.Application.GetService<IConfigurationRepositoriesFactory>().CreateConfigurationRepositoryFromCurrentVersion();
            // The settings list consulted comes from ModuleRegistrationMediator, filled by the
            // RegisterGlobalSetting calls in RegisterInfluxEntities during OnInitialize.
            InfluxGlobalSettings globalSettings = configurationRepository.GetSingletonEntity<InfluxGlobalSettings>();
            // The repository is updated and saved only when CompleteSettingList returns true;
            // otherwise nothing is written to the configuration version.
            if (globalSettings.CompleteSettingList(ModuleRegistrationMediator.GlobalSettingsRegistration))
            {
                configurationRepository.Update(globalSettings);
                configurationRepository.SaveChanges();
            }

            //Register AttachedSetting to OrganizationalEntity
            context.Application.GetService<IConfigurationComposer>().RegisterAttachedSettings(new List<AttachedSettingRegistration>
            {
                new AttachedSettingRegistration(SystemResourcesUI.ContinuityThresholdsSettings,
                                                typeof(FlowMeter),
                                                typeof(ContinuityThresholdsSettings)),
                new AttachedSettingRegistration(SystemResourcesUI.ContinuityThresholdsSettings,
                                                typeof(CollectionSystem),
                                                typeof(ContinuityThresholdsSettings)),
                new AttachedSettingRegistration(SystemResourcesUI.ContinuityThresholdsSettings,
                                                typeof(CollectionSewageSystem),
                                                typeof(ContinuityThresholdsSettings)),
                new AttachedSettingRegistration(EntitiesResources.VolumeThresholdSettings,
                                                typeof(WasteWaterTreatmentPlant),
                                                typeof(VolumeThreshold))
            });
        }

        /// <summary>
        /// Adds InfluxQueryOptionsMiddleware in the pre-configuration step, passing the entity
        /// store resolved from the application services to its constructor.
        /// </summary>
        protected override void OnPreConfigurePipeline(IApplicationBuilder applicationBuilder)
        {
            base.OnPreConfigurePipeline(applicationBuilder);

            // IEntityStore is aliased to FendaVia.Em2s.Execution.IEntityStore, so this resolves
            // the execution store interface.
            var executionEntityStore = applicationBuilder.ApplicationServices.GetService<IEntityStore>();
            applicationBuilder.UseMiddleware<InfluxQueryOptionsMiddleware>(executionEntityStore);
        }

        /// <summary>
        /// Assigns icon CSS classes to time series entities and scalar indicator hierarchy nodes in
        /// the shared icon container.
        /// </summary>
        protected override void OnConfigurePipeline(ApplicationPipelineConfigurationContext context)
        {
            base.OnConfigurePipeline(context);

            IEntitiesIconCssClassContainer iconCssClassContainer = context.ApplicationBuilder.ApplicationServices.GetRequiredService<IEntitiesIconCssClassContainer>();

            iconCssClassContainer.RegisterIconCssClass(typeof(TimeSeriesBase), $"fas fa-chart-area");
            iconCssClassContainer.RegisterIconCssClass(typeof(ScalarIndicatorHierarchyNode), $"fas fa-chart-bar");
        }

        /// <summary>
        /// Stops custom services when the application shuts down; Closing also calls StopAll, so
        /// both paths stop them.
        /// </summary>
        protected override void OnApplicationShutdown(ApplicationShutdownContext context)
        {
            base.OnApplicationShutdown(context);

            context.ServiceProvider.GetService<ICustomServicesManager>().StopAll();
        }

        /// <summary>
        /// Configures runtime features in one fluent chain covering configurator, shell, message
        /// bus, hierarchies, data sources, publication and dynamic reports, then adds DI
        /// registrations, quantity import files and named import services. The Configurator
        /// callback also loads EntityModel.config into the entityModelConfiguration field that
        /// Starting later reads.
        /// </summary>
        protected override void OnInitialize(RuntimeInitializationContext context)
        {
            base.OnInitialize(context);

            // Em2s entity types are registered before Influx ones, and both before the entity
            // model file is applied.
            context.Features.Configurator(options =>
                {
                    #region Entities
                    
                    // Register Entities for EM2S  
                    RegisterEm2sEntities(options);

                    // Register Entities for Influx
                    RegisterInfluxEntities(options);

                    // Register entity model configuration
                    string entityModelFile = Path.Combine(InfluxEnvironment.DataDirectory, "EntityModel.config");
                    // The file name is built from InfluxEnvironment.DataDirectory; when the file
                    // is missing the field stays null and no extra parameters or attached time
                    // series are registered.
                    LoadEntityModelConfiguration(context, options, entityModelFile);

                    // Auto configurators are registered after the entity types they work on.
                    RegisterAutoConfigurators(options);

                    options.RegisterEntityNodeConverterBehavior<ResaveAllEntityNodeConverterBehavior>();

                    // Registers form metadata builders and tree builders used by the configurator
                    // UI.
                    options.RegisterConfiguratorFormMetadataBuilder<Em2sEntitiesConfigurationFormBuilder>();
                    options.RegisterConfiguratorFormMetadataBuilder<CoreConfigurationFormBuilder>();
                    options.RegisterConfiguratorFormMetadataBuilder<EntitiesConfigurationFormBuilder>();
                    options.RegisterConfiguratorFormMetadataBuilder<ComputeMethodConfigurationFormBuilder>();
                    options.RegisterConfiguratorFormMetadataBuilder<EventConfigurationFormBuilder>();
                    options.RegisterConfiguratorTreeBuilder<CoreConfigurationTreeBuilder>();  
                    options.RegisterConfiguratorTreeBuilder<UserEventConfigurationTreeBuilder>();
                    // Gates get GateDataCoherenceInvalidationSettings as an attached property.
                    options.RegisterAttachedProperty<Gate, GateDataCoherenceInvalidationSettings>();

                    #endregion
                })
                .Shell(options =>
                {
                    // The dashboard search source is keyed by its type name.
                    options.ConfigureSearch(searchOptions =>
                    {
                        searchOptions.AddSearchSource<DashboardSearchSource>(nameof(DashboardSearchSource));
                    });

                    options.ConfigureMenus(menusOptions =>
                    {
                        menusOptions.RegisterMenuProvider<FendaVia.Influx.Em2sExtensions.Menu.CoreMenuProvider>();
                    });

                    options.ConfigureUserSettings(userSettingsOptions =>
                    {
                        // Adds the three user setting categories defined in
                        // RegisterUserSettingsCategories.
                        RegisterUserSettingsCategories(userSettingsOptions);
                    });
                })
                .MessageBus(options =>
                {
                    // One handler for saved scalar samples and four generic binary handlers, one
                    // for each binary field type: SpatialField, SpatialVector2DField, TableField
                    // and Vector2D.
                    options.RegisterInternalEventHandler<Em2sExtensions.TimeSeries.ScalarTimeSeriesDataSamplesSavedInternalEventHandler, IScalarTimeSeriesDataSamplesSaved>();

                    options.RegisterInternalEventHandler<Em2sExtensions.TimeSeries.BinaryTimeSeriesDataSamplesSavedInternalEventHandler<SpatialField>, Em2sExtensions.TimeSeries.IBinaryTimeSeriesDataSamplesSaved<SpatialField>>();
                    options.RegisterInternalEventHandler<Em2sExtensions.TimeSeries.BinaryTimeSeriesDataSamplesSavedInternalEventHandler<SpatialVector2DField>, Em2sExtensions.TimeSeries.IBinaryTimeSeriesDataSamplesSaved<SpatialVector2DField>>();
                    options.RegisterInternalEventHandler<Em2sExtensions.TimeSeries.BinaryTimeSeriesDataSamplesSavedInternalEventHandler<TableField>, Em2sExtensions.TimeSeries.IBinaryTimeSeriesDataSamplesSaved<TableField>>();
                    options.RegisterInternalEventHandler<Em2sExtensions.TimeSeries.BinaryTimeSeriesDataSamplesSavedInternalEventHandler<Vector2D>, Em2sExtensions.TimeSeries.IBinaryTimeSeriesDataSamplesSaved<Vector2D>>();
                })
                .Hierarchy(options =>
                {
                    // The workspace hierarchy gets an entity type filter, a translator for scalar
                    // indicator nodes, and spatial time series and data administration filters,
                    // all keyed by the workspace hierarchy definition.
                    options.RegisterNamedHierarchyBuilder<UDWorkspaceHierarchyBuilder>()
                        .RegisterHierarchyNodeFilter<EntityTypeNameFilter>(DefaultHierarchyDefinitions.WorkspaceHierarchy)
                        .RegisterHierarchyNodeTranslator<ScalarIndicatorHierarchyNode, ScalarIndicatorNodeTranslator>(DefaultHierarchyDefinitions.WorkspaceHierarchy)
                        .RegisterHierarchyNodeFilter<SpatialTimeSeriesNodeFilter>(DefaultHierarchyDefinitions.WorkspaceHierarchy)
                        .RegisterHierarchyNodeFilter<DataAdministrationWorkspaceHierarchyNodeFilter>(DefaultHierarchyDefinitions.WorkspaceHierarchy);

                    // The navigation and user management builders are registered without filters
                    // or translators.
                    options.RegisterNamedHierarchyBuilder<UDWorkspaceNavigationHierarchyBuilder>();
                    options.RegisterNamedHierarchyBuilder<UDUserManagementHierarchyBuilder>();

                    // The sewage system, default and rain builders each get the same three
                    // filters, geographic entity, entity type name and additional permissions,
                    // keyed by their own hierarchy definition.
                    options.RegisterNamedHierarchyBuilder<SewageSystemNamedHierarchyBuilder>()
                        .RegisterHierarchyNodeFilter<GeographicEntityNodeFilter>(UDHierarchyDefinitions.UDSewageSystemHierarchy)
                        .RegisterHierarchyNodeFilter<EntityTypeNameFilter>(UDHierarchyDefinitions.UDSewageSystemHierarchy)
                        .RegisterHierarchyNodeFilter<AdditionalPermissionsNodeFilter>(UDHierarchyDefinitions.UDSewageSystemHierarchy);

                    options.RegisterNamedHierarchyBuilder<DefaultNamedHierarchyBuilder>()
                        .RegisterHierarchyNodeFilter<GeographicEntityNodeFilter>(UDHierarchyDefinitions.UDDefaultHierarchy)
                        .RegisterHierarchyNodeFilter<EntityTypeNameFilter>(UDHierarchyDefinitions.UDDefaultHierarchy)
                        .RegisterHierarchyNodeFilter<AdditionalPermissionsNodeFilter>(UDHierarchyDefinitions.UDDefaultHierarchy);

                    options.RegisterNamedHierarchyBuilder<RainNamedHierarchyBuilder>()
                        .RegisterHierarchyNodeFilter<GeographicEntityNodeFilter>(UDHierarchyDefinitions.UDRainHierarchy)
                        .RegisterHierarchyNodeFilter<EntityTypeNameFilter>(UDHierarchyDefinitions.UDRainHierarchy)
                        .RegisterHierarchyNodeFilter<AdditionalPermissionsNodeFilter>(UDHierarchyDefinitions.UDRainHierarchy);

                    // The entity named hierarchy builder is registered without filters.
                    options.RegisterNamedHierarchyBuilder<EntityNamedHierarchyBuilder>();
                })
            .DataSources(options =>
            {
                // Nine data source types are added; UDScalarTimeSeriesDataSource is aliased to the
                // FendaVia.Influx.Client type.
                options.AddDataSource<ScalarTimeSeriesIntervalDataSource>();
                options.AddDataSource<InstantIndicatorIntervalDataSource>();
                options.AddDataSource<UDScalarTimeSeriesDataSource>();
                options.AddDataSource<SpatialDoubleTimeSeriesDataSource>();
                options.AddDataSource<SpatialVector2DTimeSeriesDataSource>();
                options.AddDataSource<SourcesTableDataSource>();
                options.AddDataSource<ScalarIndicatorDataSource>();
                options.AddDataSource<TimeSeriesCollectionDataSource>();
                options.AddDataSource<RainGaugeTimeSeriesDataSource>();

                // Only UDScalarTimeSeriesDataSource gets a data edit handler for scalar edits.
                options.RegisterScalarDataSourceDataEditHandler<UDScalarTimeSeriesDataSource, UDScalarTimeSeriesDataSourceDataEditHandler>();
            })
            .Publication(options =>
            {
                // Adds the configurator for publishing core entities through the publication API.
                options.AddPublicationServiceConfigurator<CoreEntitiesApiConfigurator>();
            })
            .DynamicReport(
                DynamicReportInitialization.AddDynamicReportEntityTypeFilters
                );

            // ComputeDispatcherFactory is also registered in Setup as IComputeDispatcherFactory;
            // here it is exposed as IComputeDispatcherSessionFactory with a transient lifetime.
            context.Services.AddTransient<HierarchyEntityChildrenGroupProvider>();
            context.Services.AddTransient<IComputeDispatcherSessionFactory, ComputeDispatcherFactory>();

            // Wraps the already registered IHierarchyView with UDHierarchyView, so callers of
            // IHierarchyView get the decorator.
            context.Services.Decorate<IHierarchyView, UDHierarchyView>();

            #region Model Data System

            // AddSingleton adds these registrations unconditionally; for single-service resolution
            // the last registration of an interface wins.
            context.Services.AddSingleton<ITimeSeriesManager, Em2sExtensions.TimeSeries.InfluxTimeSeriesManager>();
            context.Services.AddSingleton<IInfluxCacheFactory, InfluxCacheFactory>();
            context.Services.AddSingleton<IInfluxTimeSeriesManagersFactory, InfluxTimeSeriesManagersEm2sFactory>();
            context.Services.AddSingleton<ITimeSeriesDataClientFactory, TimeSeriesDataClientFactory>();
            context.Services.AddSingleton<IInfluxSimulationManager, InfluxSimulationManager>();

            // TryAdd only registers when the interface has no registration yet, so an
            // implementation added earlier by another module takes precedence over these defaults.
            context.Services.TryAddSingleton<IEquipmentConstraintManager, DefaultEquipmentConstraintManager>();
            context.Services.TryAddTransient<IReroutingManager, DefaultReroutingManager>();

            context.Services.TryAddTransient<OfflineSimulation.IOfflineSimulationConfigurationManager, DefaultOfflineSimulationConfigurationManager>();

            // Extension calls that replace the pump and energy monitoring navigation service and
            // register the table cell converter manager.
            context.Services.ReplacePumpAndEnergyMonitoringNavigationService();
            context.Services.RegisterTableCellConverterManager();

            // Configures dynamic report entities on the feature options, separate from the entity
            // type filters passed to DynamicReport above.
            DynamicReportInitialization.ConfigureDynamicReportEntities(context.Features);
            context.Services.TryAddSingleton<FendaVia.Em2s.Reporting.TimeSeries.ITimeSeriesReportDataProvider, FendaVia.Influx.Reporting.TimeSeriesReportDataProvider>();
            context.Services.TryAddSingleton<IModelFutureFallbackTimeSeriesService, ModelFutureFallbackTimeSeriesService>();
            #endregion

            // Dimension and quantity definitions are read from YAML files in the module's
            // ConfigurationImports directory.
            context.RegisterQuantitiesImport(options =>
            {
                options.DimensionsFilePath =
                    Path.Combine(ModuleDirectory, "ConfigurationImports", "Dimensions.yaml");
                options.QuantitiesFilePath =
                    Path.Combine(ModuleDirectory, "ConfigurationImports", "StandardQuantities.yaml");
            });

            // Import services are registered statically under fixed string keys, one key per
            // imported entity kind.
            EntityApplicationModuleInitializationContextExtension.RegisterImportService<CatchmentImportService>("Catchment");
            EntityApplicationModuleInitializationContextExtension.RegisterImportService<CollectionSystemImportService>("CollectionSystem");
            EntityApplicationModuleInitializationContextExtension.RegisterImportService<GeographicAreaImportService>("GeographicArea");
            EntityApplicationModuleInitializationContextExtension.RegisterImportService<MeshImportService>("MeshGrid");
         }

        #endregion

        #region Private Methods

        /// <summary>
        /// Registers the steady flow task only when at least one SteadyFlowDiagnosticModel is
        /// enabled and the settings singleton has an enabled scheduler. Tracker dependencies of the
        /// enabled models are registered on the scheduler before the task is added.
        /// </summary>
        private static void RegisterSteadyFlowTask(IEntityStore entityStore, ITaskRegistrationService taskRegistrationService,
            ITimeSeriesTrackerManager timeSeriesTrackerManager)
        {
            IEnumerable<SteadyFlowDiagnosticModel> models =
                entityStore.GetEntities<SteadyFlowDiagnosticModel>().Where(e => e.Enable);
            // With no enabled models nothing is registered, not even tracker dependencies.
            if (!models.Any())
            {
                return;
            }

            SteadyFlowDiagnosticSettings settings = entityStore.GetSingleton<SteadyFlowDiagnosticSettings>();
            // The null-conditional chain covers a missing settings singleton or scheduler: both
            // make the expression null, and null != true returns early, as does Enable false.
            if (settings?.InfluxScheduler?.Enable != true )
            {
                return;
            }

            var steadyFlowScheduler = new SteadyFlowScheduler(timeSeriesTrackerManager, settings);
            steadyFlowScheduler.RegisterTrackerDepencies(models);

            // The schedule comes from the settings' scheduler; concurrent runs are disallowed and
            // users cannot schedule this task, and running at startup follows the settings.
            var taskConfiguration = new TaskConfiguration(settings.InfluxScheduler)
            {
                AllowConcurrentExecution = false,
                IsUserSchedulable = false,
                RunImmediatelyAfterStartup = settings.RunImmediatelyAfterStartup,
                DisplayTraceOfStartAndEnd = false
            };

            taskRegistrationService.RegisterTask(SystemResourcesUI.InfiltrationModel, steadyFlowScheduler,
                taskConfiguration);
        }

        /// <summary>
        /// Registers the pumping flow estimation task when at least one model is enabled and the
        /// computation settings have an enabled scheduler; unlike the steady flow task, users may
        /// schedule it.
        /// </summary>
        private static void RegisterPumpingFlowEstimationTask(IEntityStore entityStore,
            ITaskRegistrationService taskRegistrationService, ITimeSeriesTrackerManager trackerManager)
        {
            if (!entityStore.GetEntities<PumpingFlowEstimationModel>().Any(model => model.Enable))
            {
                return;
            }

            FendaVia.Influx.Entities.Models.PumpingFlowEstimationComputationSettings settings =
                entityStore.GetSingleton<FendaVia.Influx.Entities.Models.PumpingFlowEstimationComputationSettings>();
            // A null or disabled scheduler skips both tracker registration and task registration.
            if (settings.InfluxScheduler != null && settings.InfluxScheduler.Enable)
            {
                IEnumerable<FendaVia.Influx.Entities.Models.PumpingFlowEstimationModel> models =
                    entityStore.GetEntities<FendaVia.Influx.Entities.Models.PumpingFlowEstimationModel>()
                        .Where(model => model.Enable);

                var scheduler =
                    new FendaVia.Influx.Entities.Models.PumpingFlowEstimationScheduler(trackerManager, settings);
                scheduler.RegisterTrackerDepencies(models);

                var taskConfiguration = new TaskConfiguration(settings.InfluxScheduler)
                {
                    AllowConcurrentExecution = false,
                    IsUserSchedulable = true,
                    RunImmediatelyAfterStartup = settings.RunImmediatelyAfterStartup,
                    DisplayTraceOfStartAndEnd = false
                };

                taskRegistrationService.RegisterTask(SystemResourcesUI.PumpingFlowEstimationModel, scheduler,
                    taskConfiguration);
            }
        }

        /// <summary>
        /// Registers a task that copies scalar time series every minute and runs at startup; all
        /// ScalarTimeSeriesCopy entities are passed in, and the task is registered even when none
        /// exist.
        /// </summary>
        private static void RegisterTimeSeriesSynchronizationTask(IEntityStore entityStore,
            ITaskRegistrationService taskRegistrationService, ITimeSeriesTrackerManager timeSeriesTrackerManager)
        {
            var options = new TaskConfiguration(TimeSpan.FromMinutes(1))
            {
                AllowConcurrentExecution = false,
                IsUserSchedulable = false,
                RunImmediatelyAfterStartup = true,
                DisplayTraceOfStartAndEnd = false
            };
            // Add tracker dependencies

            var timeSeriesCopyTask =
                new ScalarTimeSeriesCopyTask(entityStore.GetEntities<ScalarTimeSeriesCopy>());
            // Dependencies are registered with the tracker manager before the task is added to the
            // registration service.
            timeSeriesCopyTask.RegisterDependenciesTracker(timeSeriesTrackerManager);

            taskRegistrationService.RegisterTask(SystemResourcesUI.TimeSeriesSynchronizationTask, timeSeriesCopyTask, options);
        }

        /// <summary>
        /// Adds three user setting categories, for purge strategy, units and about; each has an
        /// empty description and a font icon class.
        /// </summary>
        private static void RegisterUserSettingsCategories(Em2sUserSettingsFeatureOptions userSettingsOptions)
        {
            userSettingsOptions
                .RegisterUserSettingCategory(new UserSettingCategory
                {
                    Id = "app.user.PURGE_STRATEGY",
                    Title = LocalizableString.FromResource(typeof(ServiceResources), nameof(ServiceResources.SettingsPurgeStrategy)),
                    Description = LocalizableString.FromString(string.Empty),
                    IconCssClassName = LocalizableString.FromString("far fa-flask")
                });
            userSettingsOptions
                .RegisterUserSettingCategory(new UserSettingCategory
                {
                    Id = "app.user.UNITS",
                    Title = LocalizableString.FromResource(typeof(ServiceResources), nameof(ServiceResources.SettingsUnits)),
                    Description = LocalizableString.FromString(string.Empty),
                    IconCssClassName = LocalizableString.FromString("far fa-sliders-h")
                });
            userSettingsOptions
                .RegisterUserSettingCategory(new UserSettingCategory
                {
                    Id = "app.user.ABOUT",
                    Title = LocalizableString.FromResource(typeof(ServiceResources), nameof(ServiceResources.SettingsAbout)),
                    Description = LocalizableString.FromString(string.Empty),
                    IconCssClassName = LocalizableString.FromString("far fa-question-circle")
                });
        }
        
        /// <summary>
        /// Loads the entity model only when the file exists; otherwise entityModelConfiguration is
        /// left unchanged and nothing is registered.
        /// </summary>
        private void LoadEntityModelConfiguration(RuntimeInitializationContext context, Em2sConfiguratorFeatureOptions options, string entityModelFileName)
        {
            if (File.Exists(entityModelFileName))
            {
                entityModelConfiguration =
                    ApplicationConfiguration.EntityModelConfiguration.LoadFromFile(entityModelFileName);

                // Attached time series
                if (entityModelConfiguration?.AttachedScalarTimeSeries != null)
                {
                    RegisterEntityModelAttachedTimeSeries(context);
                }

                // Extended static parameters
                if (entityModelConfiguration?.StaticParameters != null)
                {
                    RegisterEntityModelExtendedParameters(options);
                }
            }
        }

        /// <summary>
        /// For each static parameter entry, registers ExtendedStaticParameters as an attached
        /// property on that entry's entity type and traces the type at verbose level.
        /// </summary>
        private void RegisterEntityModelExtendedParameters(Em2sConfiguratorFeatureOptions options)
        {
            foreach (FendaVia.Influx.ApplicationConfiguration.EntityModelStaticParameters parameter in entityModelConfiguration.StaticParameters)
            {
                TraceSource.TraceVerbose($"Static parameters loaded for type {parameter.EntityType}.");

                options.RegisterAttachedProperty<ExtendedStaticParameters>(parameter.EntityType);
            }
        }

        /// <summary>
        /// For each attached time series entry, registers an attached scalar time series on the
        /// entry's entity type, tagged with its tag and a plain-string label from its name, and
        /// sets its source through the options callback.
        /// </summary>
        private void RegisterEntityModelAttachedTimeSeries(RuntimeInitializationContext context)
        {
            foreach (FendaVia.Influx.ApplicationConfiguration.EntityModelAttachedTimeSeries item in entityModelConfiguration.AttachedScalarTimeSeries)
            {
                // The source stays null when no default source type is configured, so the callback
                // then assigns a null source.
                TimeSeriesSource<double> source = null;
                if (item.DefaultSourceType != null)
                {
                    // Activator.CreateInstance needs a public parameterless constructor, and the
                    // explicit cast throws InvalidCastException unless the type derives from
                    // TimeSeriesSource<double>.
                    source = (TimeSeriesSource<double>)Activator.CreateInstance(item.DefaultSourceType);
                }

                context.RegisterAttachedScalarTimeSeries(item.EntityType,
                    AttachedEntityTag.Create(item.Tag, LocalizableString.FromString(item.Name)),
                    null,
                    options => 
                    {
                        // The callback assigns the one instance created for this entry; source is
                        // declared inside the loop, so each entry's callback captures its own
                        // variable.
                        options.Entity.Source = source; 
                    });
            }
        }

        /// <summary>
        /// For each CustomHierarchy entity, registers two builders, one for the hierarchy and one
        /// for its entities, each under the builder's own Name in the Em2s hierarchy service.
        /// </summary>
        private static void RegisterCustomHierarchies(RuntimeStartedContext context)
        {
            var hierarchyService = context.ServiceProvider.GetService<FendaVia.Em2s.Hierarchies.IHierarchyService>();
            foreach (var customHierarchie in context.EntityStore.GetEntities<CustomHierarchy>())
            {
                var hierarchyBuilder = new CustomHierarchyBuilder(customHierarchie, context.EntityStore);
                hierarchyService.Register(hierarchyBuilder.Name, hierarchyBuilder);
                var entitiesHierarchyBuilder = new CustomEntitiesHierarchyBuilder(customHierarchie, context.EntityStore);
                hierarchyService.Register(entitiesHierarchyBuilder.Name, entitiesHierarchyBuilder);
            }
        }

        /// <summary>
        /// Adds a geographic entity node filter for each CustomHierarchy, keyed by its Mnemonic.
        /// </summary>
        private static void RegisterCustomHierarchiesFilters(RuntimeStartedContext context)
        {
            foreach (CustomHierarchy customHierarchie in context.EntityStore.GetEntities<CustomHierarchy>())
            {
                context.RegisterHierarchyNodeFilter<GeographicEntityNodeFilter>(customHierarchie.Mnemonic);
            }
        }

        /// <summary>
        /// Registers all tasks for the current entity store: entity-defined scheduled and triggered
        /// tasks, a hidden daily alert task, model tasks, web API connector tasks and the signal
        /// duration task. The gate coherence step only registers tracker dependencies and adds no
        /// task.
        /// </summary>
        private static void ScheduleTasks(IServiceProvider serviceProvider, IEntityStore entityStore)
        {
            var taskRegistrationService = serviceProvider.GetService<ITaskRegistrationService>();
            var timeSeriesTrackerManager = serviceProvider.GetService<ITimeSeriesTrackerManager>();

            RegisterScheduledTasks(entityStore, taskRegistrationService);
            RegisterTriggerTasks(entityStore, taskRegistrationService);

            // The alert task runs once per day, is hidden, and does not trace its start and end.
            var alertTaskOptions = new TaskConfiguration(new PeriodSpan(1, PeriodSpanUnit.Day))
            {
                IsHidden = true,
                DisplayTraceOfStartAndEnd = false
            };
            taskRegistrationService.RegisterTask(SystemResources.AlertTaskName, new AlertTask(), alertTaskOptions);

            RegisterPCAModelTasks(entityStore, taskRegistrationService, timeSeriesTrackerManager);
            RegisterPumpingFlowEstimationTask(entityStore, taskRegistrationService, timeSeriesTrackerManager);
            RegisterSteadyFlowTask(entityStore, taskRegistrationService, timeSeriesTrackerManager);
            RegisterTimeSeriesSynchronizationTask(entityStore, taskRegistrationService, timeSeriesTrackerManager);
            RegisterForecastAggregationModelTask(entityStore, taskRegistrationService, timeSeriesTrackerManager);
            RegisterForecastConditionModelTask(entityStore, taskRegistrationService, timeSeriesTrackerManager);
            RegisterEm2sWebApiDataConnectorTask(entityStore, taskRegistrationService);
            RegisterSignalDurationInvalidationTask(entityStore, taskRegistrationService, timeSeriesTrackerManager);
            RegisterGateCoherenceModel(entityStore, timeSeriesTrackerManager);

        }

        /// <summary>
        /// Registers tracker dependencies of the gate data coherence model; with no model it
        /// returns, and SingleOrDefault throws InvalidOperationException when more than one exists.
        /// </summary>
        private static void RegisterGateCoherenceModel(IEntityStore entityStore, ITimeSeriesTrackerManager tracker)
        {
            var model = entityStore.GetEntities<FendaVia.Influx.Entities.Models.GateDataCoherenceModel>().SingleOrDefault();
            if (model == null)
            {
                return;
            }
            
            model.RegisterTrackerDependencies(tracker, entityStore);
        }

        /// <summary>
        /// Registers one task per Em2sWebApiDataConnector whose scheduler is present and enabled,
        /// named after the connector.
        /// </summary>
        private static void RegisterEm2sWebApiDataConnectorTask(IEntityStore entityStore, ITaskRegistrationService taskRegistrationService)
        {
            foreach (Em2sWebApiDataConnector connector in entityStore.GetEntities<Em2sWebApiDataConnector>().Where(connector =>
                         connector.Scheduler?.Enable == true))
            {
                var taskTrigger = new Em2SWebApiConnectorTask(connector);
                ScheduledTaskOptions taskOptions = connector.Scheduler.BuildOptions();
                // The scheduler must hold exactly one ScheduledTaskTriggerConfiguration: none hits
                // the explicit throw, and two or more make SingleOrDefault throw.
                ScheduledTaskTriggerConfiguration triggerConfiguration =
                    connector.Scheduler.Triggers.OfType<ScheduledTaskTriggerConfiguration>().SingleOrDefault() ?? throw new InvalidOperationException("No valid sheduler trigger configuration.");
                // The period is parsed from the trigger configuration; startup and concurrency
                // flags come from the scheduler options, and missed periodic actions are not
                // skipped.
                var taskConfiguration = new TaskConfiguration(triggerConfiguration.Period.ParseSchedulerConfiguration())
                {
                    RunImmediatelyAfterStartup = taskOptions.RunImmediatelyAfterStartup,
                    AllowConcurrentExecution = taskOptions.AllowConcurrentExecution,
                    SkipNonExecutedPeriodicActions = false,
                };
                taskRegistrationService.RegisterTask(connector.Name, taskTrigger, taskConfiguration);
            }
        }

        /// <summary>
        /// Registers one scheduler task over all enabled ForecastConditionModel entities, running
        /// every five minutes and not at startup; nothing is registered when none is enabled.
        /// </summary>
        private static void RegisterForecastConditionModelTask(IEntityStore entityStore, ITaskRegistrationService taskRegistrationService, ITimeSeriesTrackerManager tracker)
        {
            ForecastConditionModel[] models = entityStore.GetEntities<ForecastConditionModel>().Where(e => e.Enable).ToArray();
            if (!models.Any())
            {
                return;
            }

            var scheduler = new ForecastConditionScheduler(tracker, models);
            scheduler.RegisterTrackerDepencies();

            var options = new TaskConfiguration(TimeSpan.FromMinutes(5))
            {
                AllowConcurrentExecution = false,
                IsUserSchedulable = false,
                RunImmediatelyAfterStartup = false,
                DisplayTraceOfStartAndEnd = false
            };

            taskRegistrationService.RegisterTask(SystemResourcesUI.ForecastCondition, scheduler, options);
        }

        /// <summary>
        /// Same pattern as the forecast condition task but for ForecastAggregationModel, with a
        /// one-minute period.
        /// </summary>
        private static void RegisterForecastAggregationModelTask(IEntityStore entityStore, ITaskRegistrationService taskRegistrationService, ITimeSeriesTrackerManager tracker)
        {
            ForecastAggregationModel[] models = entityStore.GetEntities<ForecastAggregationModel>().Where(e => e.Enable).ToArray();
            if (!models.Any())
            {
                return;
            }

            var scheduler = new ForecastAggregationScheduler(tracker, models);
            scheduler.RegisterTrackerDepencies();

            var options = new TaskConfiguration(TimeSpan.FromMinutes(1))
            {
                AllowConcurrentExecution = false,
                IsUserSchedulable = false,
                RunImmediatelyAfterStartup = false,
                DisplayTraceOfStartAndEnd = false
            };

            taskRegistrationService.RegisterTask(SystemResourcesUI.ForecastAggregations, scheduler, options);
        }

        /// <summary>
        /// Every PCAModel, with no enable filter, registers its tracker dependencies and a daily,
        /// user-schedulable task under its own name.
        /// </summary>
        private static void RegisterPCAModelTasks(IEntityStore entityStore, ITaskRegistrationService taskRegistrationService, ITimeSeriesTrackerManager tracker)
        {
            // SCHEDULED TASKS
            foreach (PCAModel task in entityStore.GetEntities<PCAModel>())
            {
                task.RegisterTrackerDependencies(tracker);

                var options = new TaskConfiguration(new PeriodSpan(1, PeriodSpanUnit.Day))
                {
                    AllowConcurrentExecution = false,
                    IsUserSchedulable = true,
                    RunImmediatelyAfterStartup = false,
                    DisplayTraceOfStartAndEnd = false
                };

                taskRegistrationService.RegisterTask(task.Name, task, options);
            }
        }
        
        /// <summary>
        /// Registers each ITriggeredTask entity with an enabled scheduler; the property pattern is
        /// false for a null scheduler, so those entities are skipped.
        /// </summary>
        private static void RegisterTriggerTasks(IEntityStore entityStore, ITaskRegistrationService taskRegistrationService)
        {
            // TRIGGERED TASKS
            foreach (ITriggeredTask triggeredTask in entityStore.GetEntities<ITriggeredTask>().Where(t =>
                         t.InfluxScheduler is { Enable: true }))
            {
                var options = new TaskConfiguration(triggeredTask.InfluxScheduler)
                {
                    AllowConcurrentExecution = false,
                    RunImmediatelyAfterStartup = triggeredTask.RunImmediatelyAfterStartup
                };

                // A time series trigger is added only when it exists, is enabled and lists at
                // least one time series; for example an enabled trigger with zero series leaves
                // the task periodic only.
                if (triggeredTask.TimeSeriesTrigger != null
                    && triggeredTask.TimeSeriesTrigger.Enable
                    && triggeredTask.TimeSeriesTrigger.TimeSeries.Count > 0)
                {
                    options.Triggers.Add(triggeredTask.TimeSeriesTrigger.GetTaskTrigger());
                }

                taskRegistrationService.RegisterTask(triggeredTask.Name, triggeredTask, options);
            }
        }

        /// <summary>
        /// Registers each IScheduledTask entity with an enabled scheduler, disallowing concurrent
        /// runs.
        /// </summary>
        private static void RegisterScheduledTasks(IEntityStore entityStore, ITaskRegistrationService taskRegistrationService)
        {
            // SCHEDULED TASKS
            foreach (IScheduledTask scheduledTask in entityStore.GetEntities<IScheduledTask>().Where(t =>
                         t.InfluxScheduler is { Enable: true }))
            {
                // Tasks run at startup by default; only tasks implementing IScheduledTaskOptions
                // can turn that off through their own setting.
                bool runImmediatelyAfterStartup = true;
                if (scheduledTask is IScheduledTaskOptions options)
                {
                    runImmediatelyAfterStartup = options.RunImmediatelyAfterStartup;
                }

                var taskOption = new TaskConfiguration(scheduledTask.InfluxScheduler)
                {
                    AllowConcurrentExecution = false,
                    RunImmediatelyAfterStartup = runImmediatelyAfterStartup
                };
                taskRegistrationService.RegisterTask(scheduledTask.Name, scheduledTask, taskOption);
            }
        }

        private void AppendAdditionnalExecutionObjects(RuntimeStartedContext context)
        {
            IExecutionEntityStore entityStore = context.ServiceProvider.GetService<IExecutionEntityStore>();
            entityStore.AddEntities(entityStore.Entities.OfType<CatchmentCollection>().Select(
                c => new ClientCatchmentCollection(c,
                    c.GetSubCatchments(context.EntityStore.Entities))).ToList());
        }        

        private void RegisterInfluxEntities(Em2sConfiguratorFeatureOptions options)
        {
            options.RegisterObjectEntitiesFromAssembly(typeof(InfluxEntity).Assembly);
            options.RegisterObject<AttachedEntityMapping<KeyValueTableTimeSeries>>();
            options.RegisterSingletonEntity<InfluxGlobalSettings>();
            options.RegisterSingletonEntity<GuiSettings>();
            options.RegisterSingletonEntity<PurgeStrategy>();
            options.RegisterSingletonEntity<ComputeSettings>();
            options.RegisterSingletonEntity<PluviometerSetting>();
            options.RegisterSingletonEntity<StandardEventTypesConfiguration>();
            options.RegisterSingletonEntity<SteadyFlowDiagnosticSettings>();
            options.RegisterSingletonEntity<DefaultMapSettings>();
            options.RegisterSingletonEntity<ExternalReferentialEntities>();
            options.RegisterSingletonEntity<FendaVia.Influx.Entities.Models.PumpingFlowEstimationComputationSettings>();
            options.RegisterObject<AttachedProperty>();
            options.RegisterObject<PeriodSpan>();
            options.RegisterObject<InfluxSchedulerConfiguration>();
            options.RegisterObject<TimeSeriesTriggerConfiguration>();
            options.RegisterObject<ColorValue>();
            options.RegisterObject<ReturnPeriodInput>();
            options.RegisterObject<ReturnPeriod>();
            options.RegisterObject<PerformanceTimeSeriesDataSource>();
            options.RegisterObject<TimeSeriesGroup>();
            options.RegisterObject<ValueConditionalTimeSeries>();
            options.RegisterObject<ManualScalarDataSource>();
            options.RegisterObject<ModelScalarDataSource>();
            options.RegisterObject<ModelSpatialDataSource>();
            options.RegisterObject<AcquiredScalarDataSource>();
            options.RegisterObject<RainFallAggregationSource>();
            options.RegisterObject<SteadyFlowSource>();
            options.RegisterObject<ManualTableDataSource>();
            options.RegisterObject<ModelTableDataSource>();
            options.RegisterObject<EmptyDataSource>();
            options.RegisterObject<ModelScalarInput>();
            options.RegisterObject<VolumeFluctuationInput>();
            options.RegisterObject<VolumeFluctuationDouble>();
            options.RegisterObject<VolumeFluctuationSerie>();
            options.RegisterObject<SpatialCell2DIndex>();
            options.RegisterObject<SpatialDoubleToScalarInstantMethod>();
            options.RegisterObject<ObsoleteSpatialDoubleToScalarInstantMethod>();
            options.RegisterObject<SpatialDoubleToScalarInstantCellsFilter>();
            options.RegisterObject<SpatialDoubleToScalarInstantCircleFilter>();
            options.RegisterObject<SpatialDoubleToScalarInstantAreaFilter>();
            options.RegisterObject<SignalCount>();
            options.RegisterObject<SignalDuration>();
            options.RegisterObject<ForecastConditionThreshold>();
            options.RegisterObject<ForecastConditionInput>();
            options.RegisterObject<ForecastConditionThresholdInput>();
            options.RegisterObject<ForecastTimeSeriesConditionThresholdInput>();
            options.RegisterObject<HasForecastData>();
            options.RegisterObject<PrecipitationFromPluviometerIndex>();
            options.RegisterObject<Integral>();
            options.RegisterObject<WeightedMean>();
            options.RegisterObject<CartesianToVectorInstantMethod>();
            options.RegisterObject<ModulusDirectionToVectorInstantMethod>();
            options.RegisterObject<ModulusDirectionToSpatialVectorInstantMethod>();
            options.RegisterObject<SpatialVectorToUInstantMethod>();
            options.RegisterObject<SpatialVectorToVInstantMethod>();
            options.RegisterObject<SpatialToSpatialInterpolationInstantMethod>();
            options.RegisterObject<SpatialToSpatialIDWSpatialField>();
            options.RegisterObject<SpatialUVToSpatial2DMethod>();
            options.RegisterObject<Spatial3DToSpatial2DInstantMethod>();
            options.RegisterObject<SpatialDoubleToSpatialInstantMethod>();
            options.RegisterObject<SlidingAggregation>();
            options.RegisterObject<PeriodicAggregation>();
            options.RegisterObject<GateFlow>();
            options.RegisterObject<PeriodicIndexDifference>();
            options.RegisterObject<KrigingInterpoler>();
            options.RegisterObject<SplineInterpoler>();
            options.RegisterObject<IsohyetInputTimeSeries>();
            options.RegisterObject<IsohyetInputEntity>();
            options.RegisterObject<Spatial3DToSpatial2DInstantMethod>();
            options.RegisterObject<ScalarTimeSeriesByPriorityMethod>();
            options.RegisterObject<KeyValueTableInstantAggregationComputeMethod>();
            options.RegisterObject<StoragePercentageMethod>();
            options.RegisterObject<FixedSpeedPumpFlowMethod>();
            options.RegisterObject<FendaVia.Influx.Entities.PumpingStationFlowMethod>();
            options.RegisterObject<FendaVia.Influx.Entities.PumpGroupFlowMethod>();

            options.RegisterObject<CombinedTimeSeries<double>>();
            options.RegisterObject<Notification>();
            options.RegisterObject<TasksNotification>();
            options.RegisterObject<AlarmNotification>();
            options.RegisterObject<ClientTimeNotification>();
            options.RegisterObject<UserDataValidationNotification>();
            options.RegisterObject<ConfigurationConditionBetween>();
            options.RegisterObject<ConfigurationConditionGreater>();
            options.RegisterObject<ConfigurationConditionLower>();
            options.RegisterObject<ConfigurationConditionNotBetween>();
            options.RegisterObject<ConfigurationConditionStaticBetween>();
            options.RegisterObject<ConfigurationConditionStaticGreater>();
            options.RegisterObject<ConfigurationConditionStaticLower>();
            options.RegisterObject<ConfigurationConditionStaticNotBetween>();
            options.RegisterObject<ConfigurationConditionVariableGreater>();
            options.RegisterObject<ConfigurationConditionVariableLower>();
            options.RegisterObject<AlertQueryAlarmGroup>();
            options.RegisterObject<AlertQueryAlarmMnemonic>();
            options.RegisterObject<MailAlertReport>();
            options.RegisterObject<AlertMessageBody>();
            options.RegisterObject<UserMessageBody>();
            options.RegisterObject<UserMessageBodyInput>();

            options.RegisterObject<PublicationSpatialTimeSeries>();
            options.RegisterObject<PublicationSpatialTimeSeriesOutput>();
            options.RegisterObject<PublicationScalarTimeSeries>();
            options.RegisterObject<PublicationScalarTimeSeriesOutput>();
            options.RegisterObject<PublicationRepositoryLocalDirectory>();
            options.RegisterObject<PublicationRepositoryFtp>();
            options.RegisterObject<PublicationRepositorySftp>();
            options.RegisterObject<PublicationRepositoryMail>();
            options.RegisterObject<PublicationWebApi>();
            options.RegisterObject<PublicationRepositoryWebApi>();
            options.RegisterObject<RainfallLegend>();
            options.RegisterObject<RainfallCondition>();

            options.RegisterObject<OperationConnector>();

            options.RegisterObject<Em2sWebApiDataConnector>();
            options.RegisterObject<Em2sWebApiDataConnectorSource>();
            options.RegisterObject<CatchpitInlet>();
            options.RegisterObject<Trackable>();
            options.RegisterObject<DataImportSeriesBase>();
            options.RegisterObject<CSVDataImportSeries>();
            options.RegisterObject<CSVDataImportSeriesIndex>();
            options.RegisterObject<CSVDataImportSeriesMnemonic>();

            options.RegisterObject<SteadyFlowAreaProperties>();

            options.RegisterObject<ModelMixedInputVector2D>();
            options.RegisterObject<ModelMixedInputDouble>();
            options.RegisterObject<ModelScalarInput>();
            options.RegisterObject<ModelForecastHorizonBase>();
            options.RegisterObject<ModelStaticForecastHorizon>();
            options.RegisterObject<ModelDynamicForecastHorizon>();

            options.RegisterObject<ContinuityThresholdsSettings>();

            options.RegisterObject<InfluxValueName>();

            options.RegisterObject<SignalDurationValidator>();
            options.RegisterObject<SimulationPeriod>();

            options.RegisterObject<GateDataCoherenceModel>();

            options.RegisterObject<DataEditFormTimeSeriesItem>();
            options.RegisterObject<DataEditFormGroup>();
            options.RegisterObject<DataEditFormItem>();

            options.RegisterObject<ExtendedStaticParameters>();

            options.RegisterObject<PumpingStationFixedValueLevel>();
            options.RegisterObject<PumpingStationTimeSeriesLevel>();

            options.RegisterAttachedProperty<IArea, EventAreaWorkflowOptions>();
            options.RegisterAttachedProperty<SpatialTimeSeries, EntityTagsAttachedProperty>();
            options.RegisterAttachedProperty<RainArea, RainSetting>();
            options.RegisterAttachedProperty<ModellingCatchmentCollection, RainSettingsStorageOptions>();
            options.RegisterAttachedProperty<Equipment, ExtraDisplayOptions>();
            options.RegisterAttachedProperty<Station, ExtraDisplayOptions>();
            options.RegisterAttachedProperty<PumpingStation, ExtraDisplayOptions>();
            options.RegisterAttachedProperty<MonitoringStation, ExtraDisplayOptions>();
            options.RegisterAttachedProperty<SewerOverflowBase, ExtraDisplayOptions>();
            options.RegisterAttachedProperty<StorageTank, ExtraDisplayOptions>();
            options.RegisterAttachedProperty<StorageTank, StorageTankCoreIndicatorProperties>();
            options.RegisterAttachedProperty<CatchpitInlet, ExtraDisplayOptions>();
            options.RegisterAttachedProperty<Trackable, ExtraDisplayOptions>();
            options.RegisterAttachedProperty<CollectionSystem, SteadyFlowAreaProperties>();
            options.RegisterAttachedProperty<CollectionSewageSystem, SteadyFlowAreaProperties>();
            options.RegisterAttachedProperty<EquipmentGroup, EntityTagsAttachedProperty>();
            options.RegisterAttachedProperty<Station, EntityTagsAttachedProperty>();

            ModuleRegistrationMediator.RegisterGlobalSetting<ContinuityThresholdsSettings>(
                SystemResourcesUI.ContinuityThresholdsSettings, options);
            ModuleRegistrationMediator.RegisterGlobalSetting<CatchpitInletEventGlobalSettings>(
              SystemResourcesUI.CatchpitEventGlobalSettings,
              options);
            ModuleRegistrationMediator.RegisterGlobalSetting<VolumeThreshold>(
                EntitiesResources.VolumeThresholdSettings, options);
        }

        private void RegisterEm2sEntities(Em2sConfiguratorFeatureOptions options)
        {
            options.RegisterObject<Location>();
            options.RegisterObject<Location3D>();
            options.RegisterObject<RegularSpatialGrid>();
            options.RegisterObject<IrregularSpatialGrid>();
            options.RegisterObject<Dimension>();
            options.RegisterObject<Unit>();
            options.RegisterObject<Quantity>();
            options.RegisterObject<SystemTimeZone>();
            options.RegisterObject<ScalarTimeSeries>();
            options.RegisterObject<SpatialTimeSeries>();
            options.RegisterObject<ScalarFaultValidator>();
            options.RegisterObject<ScalarMinMaxValidator>();
            options.RegisterObject<ScalarSlopeValidator>();
            options.RegisterObject<ScalarDeadbandValidator>();
            options.RegisterObject<ScalarDefaultValueGapFiller>();
            options.RegisterObject<ScalarBackwardStepGapFiller>();
            options.RegisterObject<ScalarForwardStepGapFiller>();
            options.RegisterObject<ScalarLinearInterpolationGapFiller>();
            options.RegisterObject<ScalarTimeSeriesAlarm>();
            options.RegisterObject<ThresholdAlarmCondition>();
            options.RegisterObject<ScalarAggregation>();
            options.RegisterObject<ScalarTimeSpanAggregation>();
            options.RegisterObject<ScalarTableConversion>();
            options.RegisterObject<InstantMathematicalExpressionCalculator>();
            options.RegisterObject<PeriodicMathematicalExpressionCalculator>();
            options.RegisterObject<AbsoluteDataConnectorFirstAcquisitionStrategy>();
            options.RegisterObject<RelativeDataConnectorFirstAcquisitionStrategy>();
            options.RegisterObject<SecondRecurringPeriodConfiguration>();
            options.RegisterObject<MinuteRecurringPeriodConfiguration>();
            options.RegisterObject<HourRecurringPeriodConfiguration>();
            options.RegisterObject<DailyRecurringPeriodConfiguration>();
            options.RegisterObject<ExternalSeriesWithNumericThresholdValidator>();
        }

        private void RegisterAutoConfigurators(Em2sConfiguratorFeatureOptions options)
        {
            // Base application
            options.RegisterAutoConfigurator<ConfigurationStandardEventTypesAutoConfigurator>();
            options.RegisterAutoConfigurator<ConfigurationSystemTimeZoneAutoConfigurator>();
            options.RegisterAutoConfigurator<ConfigurationStandardColorsAutoConfigurator>();
            options.RegisterAutoConfigurator<ConfigurationOrganizationalEntitiesAutoConfigurator>();
            options.RegisterAutoConfigurator<AnalyticViewAutoConfigurator>();
            options.RegisterAutoConfigurator<ContinuityThresholdsSettingsAutoConfigurator>();
            options.RegisterAutoConfigurator<AttachedTimeseriesAutoConfigurator>();
            options.RegisterAutoConfigurator<InfluxRainfallAutoConfigurator>();
            options.RegisterAutoConfigurator<ExtendedPropertiesAutoConfigurator>();
            options.RegisterAutoConfigurator<ColorScalesAutoConfigurator>();
            options.RegisterAutoConfigurator<ExternalModelAutoConfigurator>();
            options.RegisterAutoConfigurator<WeirTimeSeriesQuantityAutoConfigurator>();
            options.RegisterAutoConfigurator<UserPreferencesToUserSettingsAutoConfigurator>();
            options.RegisterAutoConfigurator<GateDataCoherenceModelAutoConfigurator>();
            options.RegisterAutoConfigurator<WeirModelFlowVolumesAutoConfigurator>();
            options.RegisterAutoConfigurator<PumpingStationAutoConfigurator>();
            options.RegisterAutoConfigurator<PumpingStationRelatedEntitiesAssociationAutoConfigurator>();
            options.RegisterAutoConfigurator<PluviometerSettingAutoConfigurator>();
        }

        
        /// <summary>
        /// Registers the signal duration invalidation task every five minutes, always, with
        /// dependencies computed over all ScalarTimeSeries entities and registered under the task's
        /// Id before the task itself.
        /// </summary>
        private static void RegisterSignalDurationInvalidationTask(IEntityStore entityStore,
            ITaskRegistrationService taskRegistrationService, ITimeSeriesTrackerManager timeSeriesTrackerManager)
        {
            var signalDurationInvalidationTask = new SignalDurationInvalidationTask();
            var options = new TaskConfiguration(TimeSpan.FromMinutes(5))
            {
                AllowConcurrentExecution = false,
                IsUserSchedulable = false,
                DisplayTraceOfStartAndEnd = false
            };

            var timeSeries = entityStore.GetEntities<ScalarTimeSeries>();
            var dependencies = signalDurationInvalidationTask.GetDependencies(timeSeries);

            timeSeriesTrackerManager.RegisterDependencies(signalDurationInvalidationTask.Id, dependencies, true);

            taskRegistrationService.RegisterTask(TimeSeriesResources.SignalDurationInvalidationTask, signalDurationInvalidationTask, options);
        }

       

        /// <summary>
        /// Registers eight entity export definitions, each keyed by its FileName constant, in one
        /// fluent chain on the export manager.
        /// </summary>
        private static void RegisterConfigurationExport(IServiceProvider serviceProvider)
        {
            serviceProvider.GetService<IConfigurationExportManager>()
                .Register(LevelMeterConfigurationEntityExportDefinition.FileName, new LevelMeterConfigurationEntityExportDefinition())
                .Register(FlowmeterConfigurationEntityExportDefinition.FileName, new FlowmeterConfigurationEntityExportDefinition())
                .Register(RectangularGateConfigurationEntityExportDefinition.FileName, new RectangularGateConfigurationEntityExportDefinition())
                .Register(StorageTankConfigurationEntityExportDefinition.FileName, new StorageTankConfigurationEntityExportDefinition())
                .Register(WeirConfigurationEntityExportDefinition.FileName, new WeirConfigurationEntityExportDefinition())
                .Register(CalculatorSourceTimeSeriesConfigurationEntityExportDefinition.FileName, new CalculatorSourceTimeSeriesConfigurationEntityExportDefinition())
                .Register(FendaVia.Influx.Configuration.Export.Definitions.ScalarTimeSeriesByPrioritySourceTimeSeriesConfigurationEntityExportDefinition.FileName, new FendaVia.Influx.Configuration.Export.Definitions.ScalarTimeSeriesByPrioritySourceTimeSeriesConfigurationEntityExportDefinition())
                .Register(FendaVia.Influx.Configuration.Export.Definitions.PublishedTimeSeriesConfigurationEntityExportDefinition.FileName, new FendaVia.Influx.Configuration.Export.Definitions.PublishedTimeSeriesConfigurationEntityExportDefinition());
        }

        #region private

        /// <summary>
        /// Forces IntegralComputationInSeconds to true, tracing an error first when the configured
        /// value was false or unset. Because IOptions&lt;T&gt;.Value is created once and cached,
        /// later readers of IOptions&lt;ComputationOptions&gt; see true.
        /// </summary>
        private void ForceIntegralInSecondsOption(System.IServiceProvider serviceProvider)
        {
            IOptions<FendaVia.Em2s.TimeSeries.ComputationOptions> optionsForm = serviceProvider.GetService<IOptions<FendaVia.Em2s.TimeSeries.ComputationOptions>>();

            if (!optionsForm.Value.IntegralComputationInSeconds)
            {
                TraceSource.TraceError("Em2s:ComputationOptions:IntegralComputationInSeconds is either not set or set to false -> value forced to true");
            }

            optionsForm.Value.IntegralComputationInSeconds = true;
        }

        /// <summary>
        /// Adds an out-of-order tag helper for active equipment and attribute helpers for dry and
        /// settling catchpit inlets.
        /// </summary>
        private static void RegisterEntityExtraInformation(IServiceProvider serviceProvider)
        {
            IEntityExtraInformationsService extraInformations = serviceProvider.GetService<IEntityExtraInformationsService>();

            extraInformations.RegisterTag<ActiveEquipment>(ActiveEquipmentTagsHelper.AppendOutOfOrderTag);
            extraInformations.RegisterAttribute<DryCatchpitInlet>(CatchpitInletAttributesHelper.DryCatchpitInlet_AppendCharacteristicsAndImageAttributes);
            extraInformations.RegisterAttribute<SettlingCatchpitInlet>(CatchpitInletAttributesHelper.SettlingCatchpitInlet_AppendCharacteristicsAndImageAttributes);
        }

        /// <summary>
        /// Registers three hierarchy groups with localized labels, for modelling catchment
        /// collections, rainfall models and external models.
        /// </summary>
        private static void RegisterHierarchyGroups(IServiceProvider serviceProvider)
        {
            var hierarchyGroupProvider = serviceProvider.GetService<FendaVia.Influx.Em2sExtensions.Hierarchies.IHierarchyGroupProvider>();
            hierarchyGroupProvider.RegisterGroup(LocalizableString.FromResource(typeof(EntitiesResources), nameof(EntitiesResources.LabelModellingArea)), typeof(ModellingCatchmentCollection));
            hierarchyGroupProvider.RegisterGroup(LocalizableString.FromResource(typeof(EntitiesResources), nameof(EntitiesResources.RainfallModel)), typeof(InfluxRainfallModel));
            hierarchyGroupProvider.RegisterGroup(LocalizableString.FromResource(typeof(EntitiesResources), nameof(EntitiesResources.ExternalModel)), typeof(ExternalModel));
        }

        /// <summary>
        /// Registers the three built-in indicator factories, then adds those defined in the entity
        /// model configuration when it was loaded; a null configuration adds nothing more.
        /// </summary>
        private static void RegisterIndicators(IServiceProvider serviceProvider, ApplicationConfiguration.EntityModelConfiguration entityModelConfiguration)
        {
            var indicatorManager = serviceProvider.GetService<IIndicatorManager>();
            indicatorManager.RegisterFactory(new RainAreaIndicators());
            indicatorManager.RegisterFactory(new Indicators.FlowMeter.FlowMeterIndicators());
            indicatorManager.RegisterFactory(new Indicators.CatchpitInlet.CatchpitInletIndicators());

            if (entityModelConfiguration != null)
            {
                entityModelConfiguration.RegisterIndicators(indicatorManager);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Shared trace source for this class, used to report static parameter loading and the
        /// forced integral option.
        /// </summary>
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
    }
}
