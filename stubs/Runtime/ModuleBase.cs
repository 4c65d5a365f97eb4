// Stand-in for the Em2s platform's module base class. The platform (here the example's host)
// calls the public entry points, which run the module's protected hooks.
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Authorization;
using Microsoft.AspNetCore.Builder;

namespace Lordetro.Em2s.Application.BuildingBlocks.Modularity
{
    /// <summary>
    /// Forwards each public entry point to a protected virtual hook. Every hook does nothing by
    /// default, and OnRuntimeStartedAsync returns an already completed task.
    /// </summary>
    public abstract class ModuleBase
    {
        /// <summary>The folder the module's files were loaded from.</summary>
        public string ModuleDirectory { get; set; } = AppContext.BaseDirectory;

        public void Initialize(RuntimeInitializationContext context) => OnInitialize(context);

        public void ConfigureAuthorization(IAuthorizationConfigurationContext context) => OnConfigureAuthorization(context);

        public void PreConfigurePipeline(IApplicationBuilder applicationBuilder) => OnPreConfigurePipeline(applicationBuilder);

        public void ConfigurePipeline(ApplicationPipelineConfigurationContext context) => OnConfigurePipeline(context);

        public void ConfigurationApplicationReady(ConfigurationApplicationStartedContext context) => OnConfigurationApplicationReady(context);

        public void VersionStarting(RuntimeVersionStartingContext context) => OnVersionStarting(context);

        public Task RuntimeStartedAsync(RuntimeStartedContext context) => OnRuntimeStartedAsync(context);

        public void ApplicationShutdown(ApplicationShutdownContext context) => OnApplicationShutdown(context);

        protected virtual void OnInitialize(RuntimeInitializationContext context)
        {
        }

        protected virtual void OnConfigureAuthorization(IAuthorizationConfigurationContext context)
        {
        }

        protected virtual void OnPreConfigurePipeline(IApplicationBuilder applicationBuilder)
        {
        }

        protected virtual void OnConfigurePipeline(ApplicationPipelineConfigurationContext context)
        {
        }

        protected virtual void OnConfigurationApplicationReady(ConfigurationApplicationStartedContext context)
        {
        }

        protected virtual void OnVersionStarting(RuntimeVersionStartingContext context)
        {
        }

        protected virtual Task OnRuntimeStartedAsync(RuntimeStartedContext context) => Task.CompletedTask;

        protected virtual void OnApplicationShutdown(ApplicationShutdownContext context)
        {
        }
    }
}
