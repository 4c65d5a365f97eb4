using FendaVia.Influx.Example;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FendaVia.Influx.Tests
{
    public class ModuleLifecycleTests
    {
        private static bool ForWantOfSqlServer(Exception exception)
        {
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                if (e is SqlException)
                {
                    return true;
                }
            }
            return false;
        }

        [Fact]
        public async Task CoreModuleStartsOnTheShippedConfigurationAndCloses()
        {
            ModuleHost host = await ModuleHostRun.StartAsync(ModuleHostRun.ShippedConfiguration);
            var unresolved = host.Services
                .Where(s => s.ServiceType.Assembly == typeof(InfluxModule).Assembly && !s.ServiceType.ContainsGenericParameters)
                .Select(s => s.ServiceType)
                .Where(t => { try { return host.ServiceProvider.GetService(t) == null; } catch (Exception e) { return !ForWantOfSqlServer(e); } })
                .ToList();
            host.Close();

            Assert.IsType<InfluxCoreModule>(Assert.Single(host.Modules));
            Assert.Equal(
                new[] { "Environment", "Initialize", "OnInitialize", "Setup(Configuration)", "Setup(Execution)", "Time-series storage", "Load configuration",
                        "OnConfigureAuthorization", "OnPreConfigurePipeline", "OnConfigurePipeline", "Started(Configuration)",
                        "OnConfigurationApplicationReady", "Loading", "Loaded", "Starting", "Started(Execution)",
                        "OnRuntimeStartedAsync", "Closing", "OnApplicationShutdown" },
                host.Steps.Select(s => s.Step));
            Assert.All(host.Steps.Where(s => s.Error != null), s => Assert.True(ForWantOfSqlServer(s.Error), s.Error.ToString()));
            Assert.Empty(unresolved);
        }
    }
}
