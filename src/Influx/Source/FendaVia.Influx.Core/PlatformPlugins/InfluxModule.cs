/*
 * Base class that gives empty virtual implementations of the configuration, execution and entity
 * module lifecycle hooks, so a derived module overrides only the hooks it needs. Setup and Started
 * each have two overloads, one for configuration contexts and one for execution contexts. The
 * argument type decides which phase an override handles.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;

namespace FendaVia.Influx
{
  /// <summary>
  /// It is abstract but has no abstract members, so it can't be instantiated directly, yet a
  /// subclass need not override anything.
  /// </summary>
  public abstract class InfluxModule : ModuleBase, IInfluxModule
  {
    #region IExecutionApplicationModule Members

    public virtual void Closing(IExecutionApplicationModuleClosingContext context)
    {
    }

    #endregion IExecutionApplicationModule Members

    #region IConfigurationApplicationModule Members

    public virtual void Setup(ConfigurationApplicationModuleSetup setup)
    {
    }

    public virtual void Started(IConfigurationApplicationModuleStartedContext context)
    {
    }

    #endregion IConfigurationApplicationModule Members

    #region IExecutionApplicationModule Members

    public virtual void Setup(ExecutionApplicationModuleSetup setup)
    {
    }

    public virtual void Loading(IExecutionApplicationModuleLoadingContext context)
    {
    }

    public virtual void Loaded(IExecutionApplicationModuleLoadedContext context)
    {
    }

    public virtual void Starting(IExecutionApplicationModuleStartingContext context)
    {
    }

    public virtual void Started(IExecutionApplicationModuleStartedContext context)
    {
    }

    #endregion IExecutionApplicationModule Members

    #region IEntityApplicationModule Members

    public virtual void Initialize(EntityApplicationModuleInitializationContext context)
    {
    }

    #endregion IEntityApplicationModule Members
  }
}
