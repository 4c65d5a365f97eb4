using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;

namespace FendaVia.Influx
{
  /// <summary>
  /// An Influx module: the platform loads it as an entity, configuration and execution application module.
  /// </summary>
  public interface IInfluxModule : IEntityApplicationModule, IConfigurationApplicationModule, IExecutionApplicationModule
  {
  }
}
