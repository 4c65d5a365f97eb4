/*
 * Forwards a named import service type to ConfigurationImportServiceRegistry; it is a plain static
 * method, not an extension method.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Configuration;

namespace FendaVia.Influx
{
  public static class EntityApplicationModuleInitializationContextExtension
  {
    public static void RegisterImportService<T>(string name) where T : IConfigurationImport
    {
      ConfigurationImportServiceRegistry.RegisterImportService<T>(name);
    }
  }
}
