// Stand-in for the Em2s platform's module setups: what a module registers in Setup goes into the
// service collection that the host builds its provider from.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace FendaVia.Em2s.Configuration
{
    public partial class ConfigurationApplicationModuleSetup
    {
        public ConfigurationApplicationModuleSetup(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }

        public void RegisterService<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService
        {
            Services.TryAddSingleton<TImplementation>();
            Services.AddSingleton<TService>(sp => sp.GetRequiredService<TImplementation>());
        }

        /// <summary>Registers a validator that the configuration repository runs when it saves a version.</summary>
        public void RegisterConfigurationVersionValidator<TValidator>() where TValidator : class, IConfigurationVersionValidator
        {
            Services.AddTransient<IConfigurationVersionValidator, TValidator>();
        }
    }

    public partial interface IConfigurationApplicationModuleStartedContext : FendaVia.Em2s.IServiceProvider
    {
    }
}

namespace FendaVia.Em2s.Execution
{
    public partial class ExecutionApplicationModuleSetup
    {
        public ExecutionApplicationModuleSetup(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }

        /// <summary>Registers a service that lives as long as the entity store (one instance).</summary>
        public void RegisterEntityStoreService<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService
        {
            Services.TryAddSingleton<TImplementation>();
            Services.AddSingleton<TService>(sp => sp.GetRequiredService<TImplementation>());
        }

        public void RegisterService<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService
        {
            RegisterEntityStoreService<TService, TImplementation>();
        }
    }

    public partial interface IExecutionApplicationModuleLoadingContext : FendaVia.Em2s.IServiceProvider
    {
    }

    public partial interface IExecutionApplicationModuleLoadedContext : FendaVia.Em2s.IServiceProvider
    {
    }

    public partial interface IExecutionApplicationModuleStartingContext : FendaVia.Em2s.IServiceProvider
    {
    }

    public partial interface IExecutionApplicationModuleStartedContext : FendaVia.Em2s.IServiceProvider
    {
    }

    public partial interface IExecutionApplicationModuleClosingContext : FendaVia.Em2s.IServiceProvider
    {
    }
}

namespace FendaVia.Em2s
{
    public partial class EntityApplicationModuleInitializationContext
    {
        public EntityApplicationModuleInitializationContext(Microsoft.Extensions.DependencyInjection.IServiceCollection services)
        {
            Services = services;
        }

        public Microsoft.Extensions.DependencyInjection.IServiceCollection Services { get; }
    }
}
