/*
 * Starts the module host on the shipped configuration and tries to resolve every non-generic
 * service type from the module's own assembly, then closes the host. It then checks that only the
 * core module loaded, that the lifecycle steps ran in exactly the order listed, that no step
 * recorded an error and that every such service resolved.
 */
using FendaVia.Influx.Example;
using Xunit;

namespace FendaVia.Influx.Tests
{
    public class ModuleLifecycleTests
    {
        [Fact]
        public async Task CoreModuleStartsOnTheShippedConfigurationAndCloses()
        {
            ModuleHost host = await ModuleHostRun.StartAsync(ModuleHostRun.ShippedConfiguration);
            // A type counts as unresolved if the provider returns null or throws; the list is
            // built before Close, while the host is still running.
            var unresolved = host.Services
                .Where(s => s.ServiceType.Assembly == typeof(InfluxModule).Assembly && !s.ServiceType.ContainsGenericParameters)
                .Select(s => s.ServiceType)
                .Where(t => { try { return host.ServiceProvider.GetService(t) == null; } catch (Exception) { return true; } })
                .ToList();
            host.Close();

            Assert.IsType<InfluxCoreModule>(Assert.Single(host.Modules));
            Assert.Equal(
                new[] { "Environment", "SQL Server replacement", "Initialize", "OnInitialize", "Setup(Configuration)", "Setup(Execution)",
                        "Time-series storage", "Load configuration", "OnConfigureAuthorization", "OnPreConfigurePipeline", "OnConfigurePipeline",
                        "Started(Configuration)", "OnConfigurationApplicationReady", "Loading", "Loaded", "Starting", "Started(Execution)",
                        "OnRuntimeStartedAsync", "Closing", "OnApplicationShutdown" },
                host.Steps.Select(s => s.Step));
            Assert.All(host.Steps, s => Assert.True(s.Error == null, s.Error?.ToString()));
            Assert.Empty(unresolved);
        }
    }
}
