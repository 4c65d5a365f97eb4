// Stand-in for the Em2s platform's application module contracts: the host calls a module
// through these interfaces.
namespace FendaVia.Em2s
{
    /// <summary>
    /// Declares bodiless interfaces through which a host calls a module at initialization,
    /// configuration and execution steps.
    /// </summary>
    public interface IEntityApplicationModule
    {
        void Initialize(EntityApplicationModuleInitializationContext context);
    }
}

namespace FendaVia.Em2s.Configuration
{
    public interface IConfigurationApplicationModule
    {
        void Setup(ConfigurationApplicationModuleSetup setup);

        void Started(IConfigurationApplicationModuleStartedContext context);
    }
}

namespace FendaVia.Em2s.Execution
{
    public interface IExecutionApplicationModule
    {
        void Setup(ExecutionApplicationModuleSetup setup);

        void Loading(IExecutionApplicationModuleLoadingContext context);

        void Loaded(IExecutionApplicationModuleLoadedContext context);

        void Starting(IExecutionApplicationModuleStartingContext context);

        void Started(IExecutionApplicationModuleStartedContext context);

        void Closing(IExecutionApplicationModuleClosingContext context);
    }
}
