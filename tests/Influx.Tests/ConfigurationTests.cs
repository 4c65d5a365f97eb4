/*
 * Starts the module host and checks what loading produces. The shipped configuration must come out
 * with its derived volume series, one global settings entity and the flow unit. An exported flow
 * meter name must be quoted. The default hierarchy must hold its sensors. A rain gauge lacking its
 * precipitation series must be reported. Each test closes its host in finally, and the last one
 * also deletes the configuration file it wrote.
 */
using FendaVia.Influx.Configuration.Export;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Example;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FendaVia.Influx.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public async Task ShippedConfigurationIsCompletedByTheModuleAtLoad()
        {
            ModuleHost host = await ModuleHostRun.StartAsync(ModuleHostRun.ShippedConfiguration);
            try
            {
                var store = host.ServiceProvider.GetRequiredService<IExecutionEntityStore>();
                FlowMeter flowMeter = store.GetEntities<FlowMeter>().Single();

                // Single throws unless exactly one step has this name, and that step must carry no
                // error.
                Assert.Null(host.Steps.Single(s => s.Step == "Load configuration").Error);
                // The shipped flow meter's volume series are asserted non-null once loading is
                // done.
                Assert.NotNull(flowMeter.HourlyVolumeTimeSeries);
                Assert.NotNull(flowMeter.DailyVolumeTimeSeries);
                Assert.Single(store.GetEntities<InfluxGlobalSettings>());
                Assert.Equal("m3/s", host.ServiceProvider.GetRequiredService<IQuantityService>().GetQuantity(StandardQuantities.Flow).Unit.Mnemonic);
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public async Task FlowMeterExportKeepsANameHoldingTheSeparatorInOneCell()
        {
            // The name holds the semicolon separator and double quotes, the two characters that
            // force quoting in a cell.
            ModuleHost host = await ModuleHostRun.StartOnAsync(new FlowMeter { Name = "F1; \"north\"" });
            try
            {
                var exports = host.ServiceProvider.GetRequiredService<IConfigurationExportManager>();

                AsyncFileProcessorResult file = exports.DownloadExportsResult(new ConfigurationExportQuery { Names = new[] { "Export definition label flow meter" } });

                // lines[1] is the first row after the header line. It exists only if the content
                // breaks lines with Environment.NewLine.
                string[] lines = System.Text.Encoding.UTF8.GetString(file.Content).Split(Environment.NewLine);
                // The name is one quoted cell, its quotes doubled.
                Assert.StartsWith("\"F1; \"\"north\"\"\";", lines[1]);
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public async Task DefaultHierarchyPutsTheSensorsUnderTheirArea()
        {
            ModuleHost host = await ModuleHostRun.StartAsync(ModuleHostRun.ShippedConfiguration);
            try
            {
                var hierarchies = host.ServiceProvider.GetRequiredService<IHierarchyService>();

                // Assert.Single fails unless the default hierarchy has exactly one root node.
                HierarchyNodeView area = Assert.Single(hierarchies.GetRootNodes(StandardHierarchies.Default));

                Assert.Equal("North catchment", area.Name.ToString());
                // Both sides are sorted by name, so the order of the children under the area does
                // not matter.
                Assert.Equal(new[] { "Flow meter F1", "Rain gauge R1" }, area.Children.Select(c => c.Name.ToString()).OrderBy(n => n));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public async Task RainGaugeWithoutPrecipitationSeriesIsReportedAtLoad()
        {
            var area = new GeographicArea { Name = "South catchment" };
            // The saved configuration holds only the area and a gauge of this type, parented to
            // the area.
            string file = await ModuleHostRun.SaveConfigurationAsync(area, new RainGaugeWithoutIndex { Name = "Rain gauge R2", Parent = area });
            var messages = new List<string>();

            // messages.Add gathers every message the host reports while starting.
            ModuleHost host = await ModuleHostRun.StartAsync(file, messages.Add);
            try
            {
                // The gauge must be the only error reported at load.
                Assert.Contains(messages, m => m.Contains("1 validation errors"));
                Assert.Contains(messages, m => m.Contains("Precipitation time series"));
            }
            finally
            {
                host.Close();
                // The file from SaveConfigurationAsync is removed only after the host that read it
                // is closed.
                File.Delete(file);
            }
        }
    }
}
