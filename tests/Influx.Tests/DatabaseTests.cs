/*
 * Saves a rain event through the repository, restarts the host on the same configuration, and
 * checks that the event reads back with a database id, its end time and its accumulation. It also
 * checks that the change listener reported that same id when the event was saved.
 */
using FendaVia.Influx.Entities;
using FendaVia.Influx.Example;
using FendaVia.Influx.Execution;
using FendaVia.Influx.SpecializedRepositories;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FendaVia.Influx.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public async Task RainEventSavedThroughTheModuleIsReadBackAfterARestart()
        {
            var start = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            ModuleHost host = await ModuleHostRun.StartAsync(ModuleHostRun.ShippedConfiguration);
            Guid gaugeId = host.ServiceProvider.GetRequiredService<IExecutionEntityStore>().GetEntities<RainGauge>().Single().Id;
            long pushedId = 0;
            // The handler is attached before the save, so pushedId takes the id raised by that
            // save. It stays 0 if no event fires, and the equality check below then fails.
            host.ServiceProvider.GetRequiredService<IRainEventChangeListenerService>().RainEventChanged += (_, e) => pushedId = e.Event.Id;
            host.ServiceProvider.GetRequiredService<IRainEventRepository>()
                .SaveRainEvent(new RainEvent { EntityId = gaugeId, StartTime = start, EndTime = start.AddHours(2), Accumulation = 12.5 });
            // The first host is closed outside any try, before the second one starts on the same
            // configuration.
            host.Close();

            host = await ModuleHostRun.StartAsync(ModuleHostRun.ShippedConfiguration);
            try
            {
                RainEvent rainEvent = Assert.Single(host.ServiceProvider.GetRequiredService<IRainEventRepository>().GetRainEvents(new RainEventQuery(gaugeId)));

                // A positive id shows the database assigned it on save.
                Assert.True(rainEvent.Id > 0);
                Assert.Equal(rainEvent.Id, pushedId);
                Assert.Equal(start.AddHours(2), rainEvent.EndTime);
                Assert.Equal(12.5, rainEvent.Accumulation);
            }
            finally
            {
                host.Close();
            }
        }
    }
}
