using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Authorization;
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
        private readonly Action<string> log;
        private readonly List<InfluxModule> modules;

        /// <param name="modules">The modules to run; by default each module class of the Influx assembly.</param>
        public ModuleHost(IConfiguration settings, Action<string> log, IEnumerable<InfluxModule> modules = null)
        {
            Settings = settings;
            this.log = log;
            this.modules = (modules ?? typeof(InfluxModule).Assembly.GetTypes()
                .Where(t => typeof(InfluxModule).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (InfluxModule)Activator.CreateInstance(t)))
                .ToList();
        }

        public IConfiguration Settings { get; }

        public IReadOnlyList<InfluxModule> Modules => modules;

        public IServiceCollection Services { get; } = new ServiceCollection();

        public System.IServiceProvider ServiceProvider { get; private set; }

        /// <summary>Each step run, with the exception it threw (null when it succeeded).</summary>
        public List<(string Step, Exception Error)> Steps { get; } = new();

        public async Task StartAsync()
        {
            Services.AddSingleton(Settings);
            Services.AddLogging();

            Run("Initialize", m => m.Initialize(new EntityApplicationModuleInitializationContext(Services)));
            Run("OnInitialize", m => m.Initialize(new RuntimeInitializationContext(Services)));
            Run("Setup(Configuration)", m => m.Setup(new ConfigurationApplicationModuleSetup(Services)));
            Run("Setup(Execution)", m => m.Setup(new ExecutionApplicationModuleSetup(Services)));

            Services.AddSingleton<FendaVia.Em2s.IServiceProvider>(sp => new ServiceProviderAdapter(sp));
            ServiceProvider = Services.BuildServiceProvider();
            var context = new ModuleContext(ServiceProvider);
            var applicationBuilder = new ApplicationBuilder(ServiceProvider);

            Run("OnConfigureAuthorization", m => m.ConfigureAuthorization(new AuthorizationConfigurationContext()));
            Run("OnPreConfigurePipeline", m => m.PreConfigurePipeline(applicationBuilder));
            Run("OnConfigurePipeline", m => m.ConfigurePipeline(new ApplicationPipelineConfigurationContext(applicationBuilder)));
            Run("Started(Configuration)", m => ((IConfigurationApplicationModule)m).Started(context));
            Run("OnConfigurationApplicationReady", m => m.ConfigurationApplicationReady(new ConfigurationApplicationStartedContext(context)));
            Run("Loading", m => m.Loading(context));
            Run("Loaded", m => m.Loaded(context));
            Run("Starting", m => m.Starting(context));
            Run("Started(Execution)", m => ((IExecutionApplicationModule)m).Started(context));
            foreach (InfluxModule module in modules)
            {
                await RunAsync("OnRuntimeStartedAsync", module, m => m.RuntimeStartedAsync(new RuntimeStartedContext(ServiceProvider)));
            }
        }

        public void Close()
        {
            var context = new ModuleContext(ServiceProvider);
            Run("Closing", m => m.Closing(context));
            Run("OnApplicationShutdown", m => m.ApplicationShutdown(new ApplicationShutdownContext(ServiceProvider)));
            (ServiceProvider as IDisposable)?.Dispose();
        }

        private void Run(string step, Action<InfluxModule> action)
        {
            foreach (InfluxModule module in modules)
            {
                RunAsync(step, module, m => { action(m); return Task.CompletedTask; }).GetAwaiter().GetResult();
            }
        }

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
    }
}
