/*
 * Runs the InfluxModule implementations of their assembly outside the platform, in the platform's
 * lifecycle order, and records each step and its outcome in Steps. StartAsync binds the
 * environment settings, starts a database shared by the whole process and registers the platform's
 * services in Services. The modules then add their own registrations through the initialization
 * and setup hooks, and the provider is built once. With that provider the entity configuration is
 * loaded and the later hooks run, ending with the awaited runtime-started hook. Close runs the
 * shutdown hooks, disposes the provider and detaches the trace listener, so it relies on
 * StartAsync having run.
 */
using System.Diagnostics;
using Em2s.Stubs.SqlServer;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Configuration.Options;
using FendaVia.Em2s.Diagnostics;
using FendaVia.Em2s.Data.Sql;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.Runtime;
using FendaVia.Influx.ApplicationConfiguration;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Module;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Configuration.Abstractions;
using Lordetro.Em2s.Application.Configurator;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.MessageBus;
using Lordetro.Em2s.Application.Shell;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Influx.Example
{
    /// <summary>
    /// Does the platform's part: creates the Influx modules and runs their lifecycle in order.
    /// A step that throws is logged and the host goes on with the next one, as the platform does
    /// with a failing module.
    /// </summary>
    public sealed class ModuleHost
    {
        /// <summary>
        /// Static, like the database it guards: every ModuleHost of the process shares one
        /// database, and the lock stops two hosts that start at the same moment from both starting
        /// it.
        /// </summary>
        private static readonly object DatabaseLock = new object();
        /// <summary>
        /// Set once by StartDatabase and never reset here, so a later host reuses it and does not
        /// read its own SqlServerReplacement settings.
        /// </summary>
        private static SqlServerReplacement database;
        private readonly Action<string> log;
        private readonly List<InfluxModule> modules;
        /// <summary>
        /// StartAsync adds this same instance to the trace source and Close removes it; Remove
        /// would not find a new instance.
        /// </summary>
        private readonly LogTraceListener traceListener;

        /// <summary>Creates each module class of the Influx assembly.</summary>
        public ModuleHost(IConfiguration settings, Action<string> log)
        {
            Settings = settings;
            this.log = log;
            traceListener = new LogTraceListener(log);
            // Each concrete type deriving from InfluxModule is created through its public
            // parameterless constructor, and InfluxModule itself is included if it isn't abstract.
            // A type without such a constructor makes Activator throw here, outside any step.
            // Every hook runs over the modules in this list's order, which is the order GetTypes
            // returns.
            modules = typeof(InfluxModule).Assembly.GetTypes()
                .Where(t => typeof(InfluxModule).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (InfluxModule)Activator.CreateInstance(t))
                .ToList();
        }

        public IConfiguration Settings { get; }

        public IReadOnlyList<InfluxModule> Modules => modules;

        /// <summary>
        /// StartAsync and the modules' initialization and setup hooks fill this. It is read once,
        /// when the provider is built, so registrations added after that don't reach
        /// ServiceProvider.
        /// </summary>
        public IServiceCollection Services { get; } = new ServiceCollection();

        public System.IServiceProvider ServiceProvider { get; private set; }

        /// <summary>Each step run, with the exception it threw (null when it succeeded).</summary>
        public List<(string Step, Exception Error)> Steps { get; } = new();

        /// <summary>Starts the modules; <paramref name="configurationFile"/> holds the entities to run (DataContract
        /// serialisation of the entity list); an empty configuration when null.</summary>
        public async Task StartAsync(string configurationFile = null)
        {
            // Runs first because it initialises InfluxEnvironment, whose DataDirectory
            // StartDatabase uses when the settings name no database directory.
            RunPlatformStep("Environment", () =>
            {
                var influxConfiguration = new InfluxApplicationConfiguration();
                Settings.GetSection("Influx").Bind(influxConfiguration);
                InfluxEnvironment.InitializeConfiguration(ApplicationInstanceMode.Execution, influxConfiguration, Settings);
            });
            // The module's traces (warnings and errors), so that a task that fails says why.
            TraceSources.GetOrCreate(typeof(InfluxModule).Namespace).Listeners.Add(traceListener);
            // If this fails the host goes on; steps that then need the database fail in turn and
            // are recorded separately.
            RunPlatformStep("SQL Server replacement", StartDatabase);

            Services.AddSingleton(Settings);
            Services.AddLogging();
            Services.AddEm2sConfigurator();
            // The platform's own application entities, and those of the maker's other products installed beside the module.
            Em2sConfiguratorFeatureOptions configurator = ConfiguratorServiceCollectionExtensions.GetOrAddOptions(Services);
            configurator.RegisterObject(typeof(Lordetro.Em2s.Application.Entities.OrganizationalEntity));
            configurator.RegisterObjectEntitiesFromAssembly(typeof(Lordetro.Aquadvanced.Models.SewerNetworkModel).Assembly);
            Services.AddEm2sTimeSeries();
            Services.AddEm2sAlarms();
            Services.AddEm2sAuthorization();
            Services.AddEm2sShell();
            Services.AddEm2sMessageBus();
            Services.AddEm2sHierarchies();
            // Registered as a factory, so the IEntityStore is resolved only when the execution
            // context first is; some registration made before the provider is built must supply
            // it.
            Services.AddSingleton<IExecutionContext>(sp =>
                new DefaultExecutionContext(sp, sp.GetRequiredService<IEntityStore>()));

            // Adds one Steps entry per module per hook: with three modules, there are three
            // "Initialize" entries.
            Run("Initialize", m => m.Initialize(new EntityApplicationModuleInitializationContext(Services)));
            Run("OnInitialize", m => m.Initialize(new RuntimeInitializationContext(Services)));
            Run("Setup(Configuration)", m => m.Setup(new ConfigurationApplicationModuleSetup(Services)));
            // Kept in a variable because the time-series step below adds to this same setup object
            // after the modules have used it.
            var executionSetup = new ExecutionApplicationModuleSetup(Services);
            Run("Setup(Execution)", m => m.Setup(executionSetup));
            // Runs after the modules' execution setup and before the provider is built. Both
            // managers use the one connection string read from the settings, for their double and
            // their binary repositories.
            RunPlatformStep("Time-series storage", () =>
            {
                // The installation's time-series storage: the module's managers over the SQL repositories of its database.
                string connectionString = SqlConfiguration.GetConnectionStringWithDefaultFallback(Settings, "DefaultEm2sRepository");
                executionSetup.AddInfluxTimeSeriesManager().UseInfluxSqlTimeSeriesRepositoryManager(options =>
                {
                    options.Double.ConnectionString = connectionString;
                    options.Binary.ConnectionString = connectionString;
                });
                executionSetup.AddInfluxTimeSeriesForecastDataManager().UseInfluxTimeSeriesForecastDataRepositoryManager(options =>
                {
                    options.Double.ConnectionString = connectionString;
                    options.Binary.ConnectionString = connectionString;
                });
            });

            // The factory wraps the provider that resolves it, so the adapter exposes that same
            // container under the platform's service-provider type.
            Services.AddSingleton<FendaVia.Em2s.IServiceProvider>(sp => new ServiceProviderAdapter(sp));
            // From here the container is fixed: hooks that add to Services later don't change what
            // this provider resolves.
            ServiceProvider = Services.BuildServiceProvider();
            var context = new ModuleContext(ServiceProvider);
            var applicationBuilder = new ApplicationBuilder(ServiceProvider);

            RunPlatformStep("Load configuration", () =>
            {
                // The known types are built from the model metadata even when there is no file;
                // the data contract reader needs them to rebuild the concrete entity types the
                // file lists.
                var options = new ConfigurationFileOptions
                {
                    FilePath = configurationFile,
                    KnownTypes = ConfigurationFile.GetKnownTypes(ServiceProvider.GetRequiredService<IModelMetadata>()).ToList(),
                };
                IReadOnlyList<EntityBase> entities = configurationFile == null ? Array.Empty<EntityBase>() : ConfigurationFile.Load(options);
                // Start also runs on the empty list when no file is given. Validation errors are
                // only logged, so the step is recorded as done unless something throws.
                IReadOnlyList<ObjectValidationError> errors = ServiceProvider.GetRequiredService<IConfigurationStartup>().Start(entities);
                log($"Configuration: {entities.Count} entities loaded, {errors.Count} validation errors");
                foreach (ObjectValidationError error in errors)
                {
                    log($"  {error.Type}: {error.Message}");
                }
            });

            Run("OnConfigureAuthorization", m => m.ConfigureAuthorization(new AuthorizationConfigurationContext()));
            Run("OnPreConfigurePipeline", m => m.PreConfigurePipeline(applicationBuilder));
            Run("OnConfigurePipeline", m => m.ConfigurePipeline(new ApplicationPipelineConfigurationContext(applicationBuilder)));
            // Each module is cast to this hook's interface. A module that doesn't implement it
            // throws InvalidCastException, which is recorded as that module's failure of this
            // step.
            Run("Started(Configuration)", m => ((IConfigurationApplicationModule)m).Started(context));
            Run("OnConfigurationApplicationReady", m => m.ConfigurationApplicationReady(new ConfigurationApplicationStartedContext(context)));
            Run("Loading", m => m.Loading(context));
            Run("Loaded", m => m.Loaded(context));
            Run("Starting", m => m.Starting(context));
            Run("Started(Execution)", m => ((IExecutionApplicationModule)m).Started(context));
            // Awaited one module at a time, in list order, and not through Run, because this hook
            // returns a task.
            foreach (InfluxModule module in modules)
            {
                await RunAsync("OnRuntimeStartedAsync", module, m => m.RuntimeStartedAsync(new RuntimeStartedContext(ServiceProvider)));
            }
        }

        /// <summary>
        /// Uses the ServiceProvider built by StartAsync. The hooks run before the provider is
        /// disposed, so modules can still resolve services while closing. The listener is removed
        /// last, so traces written during shutdown and disposal still reach the log. Close's steps
        /// are added to the same Steps list.
        /// </summary>
        public void Close()
        {
            var context = new ModuleContext(ServiceProvider);
            Run("Closing", m => m.Closing(context));
            Run("OnApplicationShutdown", m => m.ApplicationShutdown(new ApplicationShutdownContext(ServiceProvider)));
            (ServiceProvider as IDisposable)?.Dispose();
            TraceSources.GetOrCreate(typeof(InfluxModule).Namespace).Listeners.Remove(traceListener);
        }

        /// <summary>
        /// Starts the replacement of SQL Server (once a process, on the port of the settings) that serves the module's
        /// database; a database that doesn't exist yet is created from the platform's and the module's schemas.
        /// </summary>
        private void StartDatabase()
        {
            lock (DatabaseLock)
            {
                if (database != null)
                {
                    return;
                }
                IConfigurationSection section = Settings.GetSection("SqlServerReplacement");
                // Port is read with GetValue<int>, which gives 0 when the key is missing.
                string directory = section["DatabaseDirectory"] ?? InfluxEnvironment.DataDirectory;
                string[] schemas =
                {
                    Path.Combine(AppContext.BaseDirectory, "SqlServer", "Em2s.sql"),
                    Path.Combine(AppContext.BaseDirectory, "Data", "Influx.sql"),
                };
                // database is assigned only when Start returns. A start that throws leaves it
                // null, so the next host tries again, and RunPlatformStep records the failure.
                database = SqlServerReplacement.Start(directory, section.GetValue<int>("Port"), schemas, log);
            }
        }

        /// <summary>
        /// Runs a step that belongs to no module: it is logged under "Platform:" and recorded once,
        /// and its exception is recorded and not rethrown.
        /// </summary>
        private void RunPlatformStep(string step, Action action)
        {
            try
            {
                action();
                log($"Platform: {step} done");
                Steps.Add((step, null));
            }
            catch (Exception e)
            {
                log($"Platform: {step} failed: {e.GetType().Name}: {e.Message}");
                Steps.Add((step, e));
            }
        }

        /// <summary>
        /// Runs a synchronous hook on each module through RunAsync. The action is wrapped in an
        /// already completed task, so waiting on it doesn't block. Each module's failure is caught
        /// separately, so the next module still runs.
        /// </summary>
        private void Run(string step, Action<InfluxModule> action)
        {
            foreach (InfluxModule module in modules)
            {
                RunAsync(step, module, m => { action(m); return Task.CompletedTask; }).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// The call to action is inside the try, so an exception thrown before a task is returned
        /// is caught like one from the awaited task.
        /// </summary>
        private async Task RunAsync(string step, InfluxModule module, Func<InfluxModule, Task> action)
        {
            try
            {
                await action(module);
                log($"{module.GetType().Name}: {step} done");
                Steps.Add((step, null));
            }
            catch (Exception e)
            {
                log($"{module.GetType().Name}: {step} failed: {e.GetType().Name}: {e.Message}");
                Steps.Add((step, e));
            }
        }

        /// <summary>Writes the traces of the module to the host's log.</summary>
        private sealed class LogTraceListener : TraceListener
        {
            private readonly Action<string> log;

            public LogTraceListener(Action<string> log)
            {
                this.log = log;
                // Only Warning, Error and Critical events pass; Information and Verbose traces are
                // dropped.
                Filter = new EventTypeFilter(SourceLevels.Warning);
            }

            /// <summary>
            /// Write and WriteLine bypass the filter, so everything written through them reaches
            /// the log.
            /// </summary>
            public override void Write(string message) => log(message);

            public override void WriteLine(string message) => log(message);

            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
            {
                // Filter can be set, hence the null check: without a filter, every event is
                // logged.
                if (Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
                {
                    log($"{source} {eventType}: {message}");
                }
            }

            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
            {
                // The message is formatted only when arguments are given, so a message that holds
                // braces, such as "{x}", is logged as it stands instead of failing in
                // string.Format.
                TraceEvent(eventCache, source, eventType, id, args == null || args.Length == 0 ? format : string.Format(format, args));
            }
        }
    }
}
