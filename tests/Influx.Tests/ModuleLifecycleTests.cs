using FendaVia.Em2s.Execution;
using FendaVia.Influx.Example;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace FendaVia.Influx.Tests
{
    public class ModuleLifecycleTests
    {
        private sealed class FailingStartModule : InfluxModule
        {
            public override void Starting(IExecutionApplicationModuleStartingContext context)
            {
                throw new InvalidOperationException("no database");
            }
        }

        [Fact]
        public async Task HostRunsEveryStepInOrderAndGoesOnPastAFailingOne()
        {
            IConfiguration settings = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();
            var host = new ModuleHost(settings, _ => { }, new[] { new FailingStartModule() });

            await host.StartAsync();
            host.Close();

            Assert.Equal(
                new[] { "Environment", "Initialize", "OnInitialize", "Setup(Configuration)", "Setup(Execution)", "OnConfigureAuthorization",
                        "OnPreConfigurePipeline", "OnConfigurePipeline", "Started(Configuration)", "OnConfigurationApplicationReady",
                        "Loading", "Loaded", "Starting", "Started(Execution)", "OnRuntimeStartedAsync", "Closing", "OnApplicationShutdown" },
                host.Steps.Select(s => s.Step));
            Assert.IsType<InvalidOperationException>(host.Steps.Single(s => s.Error != null && s.Step == "Starting").Error);
        }
    }
}
