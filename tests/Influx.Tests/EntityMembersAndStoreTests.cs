/*
 * Tests that run a module host on a configuration file saved from the given entities and check two
 * things: an entity-model indicator reads a flow meter's flow, and a catchment shapefile re-import
 * replaces the earlier catchments in the execution entity store. Each test closes its host in a
 * finally block, so a failed assertion still stops it. The Shapefile helper builds an in-memory
 * zipped shapefile, and the geographic-area import tests use it too.
 */
using System.IO.Compression;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Example;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.TimeSeries;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NetTopologySuite.Features;
using Xunit;
using Coordinate = NetTopologySuite.Geometries.Coordinate;

namespace FendaVia.Influx.Tests
{
    public class EntityMembersAndStoreTests
    {
        [Fact]
        public async Task EntityModelIndicatorReadsTheFlowOfAFlowMeterThroughItsFlowReference()
        {
            // The temporary directory becomes Influx:DataDirectory, where EntityModel.config is
            // written. The XML declares the instant indicator MaxFlow on FlowMeter, taking the Max
            // aggregation of Flow.FlowTimeSeries.
            string data = Directory.CreateTempSubdirectory("entity-model-").FullName;
            File.WriteAllText(Path.Combine(data, "EntityModel.config"), "<entityModel><indicators><instantIndicator type=\"FendaVia.Influx.Entities.FlowMeter, FendaVia.Influx\" tag=\"MaxFlow\" name=\"Max flow\">"
                + "<expression operator=\"Add\" /><inputs><input timeSeries=\"Flow.FlowTimeSeries\" aggregation=\"Max\" /></inputs></instantIndicator></indicators></entityModel>");
            // The in-memory key is added after the shared settings, so only the data directory
            // changes and the rest of ModuleHostRun.Settings stays as built.
            IConfiguration settings = new ConfigurationBuilder().AddConfiguration(ModuleHostRun.Settings).AddInMemoryCollection(new Dictionary<string, string> { ["Influx:DataDirectory"] = data }).Build();
            var meter = new FlowMeter { Name = "F1", Flow = new EmbeddedFlowAndVolumes { FlowTimeSeries = new ScalarTimeSeries { Name = "F1 flow", Source = new ManualScalarDataSource() } } };
            ModuleHost host = await ModuleHostRun.StartOnAsync(settings, meter);
            try
            {
                // The meter is read back by Id from the host's execution store, whose entities
                // were loaded from the saved file, and the samples are saved through that
                // instance.
                var flow = ((FlowMeter)host.ServiceProvider.GetRequiredService<IExecutionEntityStore>().GetEntityIfExists(meter.Id)).FlowTimeSeries;
                DateTime start = DateTimeHelper.UtcNowInSeconds.AddHours(-3);
                // Samples fall at start+1h (0.5), start+2h (2.5) and start+2.5h (1.0), all inside
                // the three-hour window queried below, so Max gives 2.5.
                await flow.SaveDataSamplesAsync(new[] { start.AddHours(1).CreateRaw(0.5), start.AddHours(2).CreateRaw(2.5), start.AddHours(2.5).CreateRaw(1.0) });

                var values = await host.ServiceProvider.GetRequiredService<IIndicatorManager>().GetInstantIndicatorDataAsync("MaxFlow", meter.Id, start, start.AddHours(3));

                Assert.Equal(2.5, values.Single().Value);
            }
            finally
            {
                // The host is closed before its data directory is deleted.
                host.Close();
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public async Task CatchmentsOfTheEntityStoreFollowAShapefileReimport()
        {
            var collection = new ModellingCatchmentCollection { Name = "Model area" };
            ModuleHost host = await ModuleHostRun.StartOnAsync(collection);
            try
            {
                var imports = host.ServiceProvider.GetRequiredService<IConfigurationImportService>();
                var store = host.ServiceProvider.GetRequiredService<IExecutionEntityStore>();
                // There are two imports into the same collection: C1,C2 and then C2,C3. After the
                // second, only C2 and C3 must remain, so C1 has to be removed rather than kept.
                // The expected arrays are already sorted to match the OrderBy.
                foreach (var names in new[] { new[] { "C1", "C2" }, new[] { "C2", "C3" } })
                {
                    // Each import repeats the same sequence: Initialize with the import kind,
                    // StartUpdate on the target collection with the zip bytes, then
                    // ValidateImport.
                    imports.Initialize("Catchment");
                    imports.StartUpdate(collection.Id, Shapefile(names));
                    imports.ValidateImport();

                    Assert.Equal(names, store.GetEntities<Catchment>().Select(c => c.Name).OrderBy(n => n));
                }
            }
            finally
            {
                host.Close();
            }
        }

        /// <summary>A zipped shapefile of one square polygon per name (attribute NAME), in longitude/latitude (.proj).</summary>
        internal static byte[] Shapefile(params string[] names)
        {
            string shapes = Directory.CreateTempSubdirectory("catchments-").FullName;
            try
            {
                // The ring has three distinct corners and repeats the first to close. Its corner
                // (2.40, 48.90) is checked in the geographic-area import test.
                var ring = new[] { new Coordinate(2.30, 48.80), new Coordinate(2.40, 48.80), new Coordinate(2.40, 48.90), new Coordinate(2.30, 48.80) };
                // One feature is written per name, all with the same geometry, and each name is
                // stored in the NAME attribute.
                NetTopologySuite.IO.Esri.Shapefile.WriteAllFeatures(names.Select(n =>
                    new Feature(new NetTopologySuite.Geometries.GeometryFactory().CreatePolygon(ring), new AttributesTable { { "NAME", n } })), Path.Combine(shapes, "catchments.shp"));
                File.WriteAllText(Path.Combine(shapes, "catchments.proj"), "+proj=longlat +datum=WGS84 +no_defs");
                // The zip is written beside the directory rather than inside it. Its bytes are
                // read into memory before the finally block deletes both.
                ZipFile.CreateFromDirectory(shapes, shapes + ".zip");
                return File.ReadAllBytes(shapes + ".zip");
            }
            finally
            {
                File.Delete(shapes + ".zip");
                Directory.Delete(shapes, true);
            }
        }
    }
}
