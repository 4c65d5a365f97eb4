using FendaVia.Influx.Example;
using Microsoft.Extensions.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FendaVia.Influx.Tests
{
    /// <summary>Starts the module the way the example does, on a configuration file.</summary>
    internal static class ModuleHostRun
    {
        public static string ShippedConfiguration => Path.Combine(AppContext.BaseDirectory, "Configuration.xml");

        public static async Task<ModuleHost> StartAsync(string configurationFile)
        {
            IConfiguration settings = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();
            var host = new ModuleHost(settings, _ => { });
            await host.StartAsync(configurationFile);
            return host;
        }
    }
}
