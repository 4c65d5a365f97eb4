/*
 * Starts a host on the shipped configuration and checks that the task manager holds exactly four
 * tasks, one of them named Purge.
 */
using FendaVia.Influx.Example;
using FendaVia.Influx.Execution;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FendaVia.Influx.Tests
{
    public class TaskSchedulingTests
    {
        [Fact]
        public async Task TaskManagerRunsTheTasksTheModuleScheduled()
        {
            ModuleHost host = await ModuleHostRun.StartAsync(ModuleHostRun.ShippedConfiguration);
            try
            {
                var taskManager = host.ServiceProvider.GetRequiredService<ITaskManager>();

                // Started(Execution) started it.
                string[] names = taskManager.GetTasks().Select(t => t.Name).ToArray();

                // The purge strategy, the alerts, the time-series synchronization and the signal duration invalidation.
                Assert.Equal(4, names.Length);
                // Purge is checked by name; the other three tasks are covered only by the count.
                Assert.Contains("Purge", names);
            }
            finally
            {
                host.Close();
            }
        }
    }
}
