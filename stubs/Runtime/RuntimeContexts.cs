// Stand-in for the Em2s runtime's module lifecycle contexts (FendaVia.Em2s.Runtime).
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Runtime
{
    /// <summary>Given to a module when the runtime registers its services.</summary>
    public partial class RuntimeInitializationContext
    {
        public RuntimeInitializationContext(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }
    }

    public partial class RuntimeVersionStartingContext
    {
        public RuntimeVersionStartingContext(System.IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        public System.IServiceProvider ServiceProvider { get; }
    }

    public partial class RuntimeStartedContext
    {
        public RuntimeStartedContext(System.IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        public System.IServiceProvider ServiceProvider { get; }
    }

    public partial class ApplicationShutdownContext
    {
        public ApplicationShutdownContext(System.IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        public System.IServiceProvider ServiceProvider { get; }
    }

    public partial class ApplicationPipelineConfigurationContext
    {
        public ApplicationPipelineConfigurationContext(IApplicationBuilder applicationBuilder)
        {
            ApplicationBuilder = applicationBuilder;
        }

        public IApplicationBuilder ApplicationBuilder { get; }
    }

    public partial class ConfigurationApplicationStartedContext
    {
        public ConfigurationApplicationStartedContext(FendaVia.Em2s.IServiceProvider application)
        {
            Application = application;
        }

        /// <summary>The configuration application, as a service provider.</summary>
        public FendaVia.Em2s.IServiceProvider Application { get; }
    }
}

namespace FendaVia.Em2s.Runtime
{
    /// <summary>The platform features a module configures in OnInitialize; each feature area adds its own
    /// extension methods (Configurator, Shell, MessageBus, Hierarchy, DataSources, ...), which return this
    /// object for chaining.</summary>
    public partial class Em2sFeatures
    {
        public Em2sFeatures(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }
    }

    public partial class RuntimeInitializationContext
    {
        private Em2sFeatures features;

        public Em2sFeatures Features => features ??= new Em2sFeatures(Services);
    }
}
