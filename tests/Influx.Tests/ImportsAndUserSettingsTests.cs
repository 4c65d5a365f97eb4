/*
 * Tests on a module host for imports, interpolation and user settings. Shapefile imports of
 * geographic areas are checked with and without a parent organisation. A CSV import parses a file
 * with Unix line ends. A spline isohyet map is computed on a small grid from three rain gauges. A
 * flow value is formatted in the unit chosen in the user's units setting. Each test starts its own
 * host and closes it in a finally block.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Example;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.TimeSeries.SpatialToSpatial;
using FendaVia.Influx.Users;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Entities;
using Lordetro.Em2s.Application.Settings;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FendaVia.Influx.Tests
{
    public class ImportsAndUserSettingsTests
    {
        [Fact]
        public async Task GeographicAreaShapefileImportedUnderAnOrganisationReachesTheEntityStore()
        {
            // The organisation is saved in the configuration file so that its Id can be the target
            // of the first import.
            var organisation = new OrganizationalEntity { Name = "Metropolis" };
            ModuleHost host = await ModuleHostRun.StartOnAsync(organisation);
            try
            {
                var imports = host.ServiceProvider.GetRequiredService<IConfigurationImportService>();
                imports.Initialize("GeographicArea");
                imports.StartUpdate(organisation.Id, EntityMembersAndStoreTests.Shapefile("Zone A"));
                imports.ValidateImport();

                var store = host.ServiceProvider.GetRequiredService<IExecutionEntityStore>();
                // Assert.Single requires exactly one area after the first import.
                GeographicArea area = Assert.Single(store.GetEntities<GeographicArea>());
                Assert.Equal("Zone A", area.Name);
                Assert.Equal(organisation.Id, area.Parent.Id);
                // The shapefile corner (2.40, 48.90) must come back as latitude 48.90 and
                // longitude 2.40, within 1e-6, so swapped axes fail.
                Assert.Contains(area.Polygon.ExteriorRing, l => Math.Abs(l.Latitude - 48.90) < 1e-6 && Math.Abs(l.Longitude - 2.40) < 1e-6);

                // An import with no target adds its areas beside those that have a parent.
                imports.Initialize("GeographicArea");
                // StartImport takes no target Id, unlike StartUpdate.
                imports.StartImport(EntityMembersAndStoreTests.Shapefile("Zone B"));
                imports.ValidateImport();

                Assert.Equal(new[] { "Zone A", "Zone B" }, store.GetEntities<GeographicArea>().Select(a => a.Name).OrderBy(n => n));
                // Zone B has no parent, while Zone A keeps the organisation checked above.
                Assert.Null(store.GetEntities<GeographicArea>().Single(a => a.Name == "Zone B").Parent);
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public async Task CsvImportReadsTheSamplesOfAFileWithUnixLineEnds()
        {
            var level = new ScalarTimeSeries { Name = "Level", Source = new ManualScalarDataSource() };
            var import = new CSVDataImport { Name = "Levels", Startline = 2, HeaderLine = 1 };
            import.Series.Add(new CSVDataImportSeriesIndex { DisplayName = "Level", TimeSeries = level, DateTimeColumnNumber = 1, ValueColumnNumber = 2 });
            ModuleHost host = await ModuleHostRun.StartOnAsync(level, import);
            try
            {
                // The import is taken from the host's store, loaded from the saved file, and not
                // from the local object.
                var parser = host.ServiceProvider.GetRequiredService<IExecutionEntityStore>().GetEntities<CSVDataImport>().Single();

                DataImportedResult result = parser.Parse(System.Text.Encoding.UTF8.GetBytes("Date;Level\n01/05/2024 00:00:00;1.5\n01/05/2024 01:00:00;2\n"));

                Assert.Empty(result.Errors);
                // The values come back in file order: 1.5, then 2.
                Assert.Equal(new[] { 1.5, 2 }, result.ImportedSeries.Single().Samples.Select(s => s.Value));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public async Task IsohyetMapIsWettestNextToTheWettestRainGauge()
        {
            // Three gauges at the centers of cells (1, 0), (2, 2) and (0, 2) of a 3 x 3 grid (row 2 to the north); the second is the wettest.
            var gauges = new[] { (2.375, 48.825), (2.425, 48.925), (2.325, 48.925) }.Select((g, i) => new RainGaugeWithoutIndex
            {
                Name = "R" + i, Location = new Location(g.Item2, g.Item1), PrecipitationTimeSeries = new ScalarTimeSeries { Name = "R" + i + " precipitation" },
            }).ToList();
            // Column x spans 2.30+0.05x to 2.35+0.05x, so its centre is 2.325+0.05x; for x=1 that
            // is 2.375, the first gauge's longitude. Rows work the same way from 48.80.
            var grid = new RectangularRegularySpacedSpatialGrid
            {
                Name = "Grid", Columns = 3, Rows = 3, HorizontalFirstPoint = 2.30, VerticalFirstPoint = 48.80, HorizontalIncrement = 0.05, VerticalIncrement = 0.05,
            };
            var spline = new SplineInterpoler();
            // Each gauge becomes a spline input, read through its PrecipitationTimeSeries
            // property.
            gauges.ForEach(g => spline.Inputs.Add(new IsohyetInputEntity { Entity = g, TimeSeriesPropertyName = nameof(RainGauge.PrecipitationTimeSeries) }));
            var isohyets = new SpatialTimeSeries { Name = "Isohyets", SpatialGrid = grid, ComputeMethod = spline };
            ModuleHost host = await ModuleHostRun.StartOnAsync(gauges.Concat(new EntityBase[] { grid, isohyets }).ToArray());
            try
            {
                var store = host.ServiceProvider.GetRequiredService<IExecutionEntityStore>();
                var time = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
                // Gauges sorted by name, R0, R1 and R2, get 1, 9 and 3 at 10:10. This makes R1, in
                // cell (2,2), the wettest.
                foreach (var (gauge, rain) in store.GetEntities<RainGaugeWithoutIndex>().OrderBy(g => g.Name).Zip(new[] { 1.0, 9.0, 3.0 }))
                {
                    await gauge.PrecipitationTimeSeries.SaveDataSamplesAsync(new[] { new DataSample<double>(time.AddMinutes(10), rain) });
                }
                // In the next hour only two gauges have rain, too few for a map.
                foreach (var gauge in store.GetEntities<RainGaugeWithoutIndex>().OrderBy(g => g.Name).Take(2))
                {
                    await gauge.PrecipitationTimeSeries.SaveDataSamplesAsync(new[] { new DataSample<double>(time.AddMinutes(70), 2.0) });
                }

                var series = store.GetEntities<SpatialTimeSeries>().Single();
                // The dispatcher computes the observed span 10:00 to 12:00 for the series. Flush
                // runs the work before the dispatcher is disposed.
                using (var dispatcher = host.ServiceProvider.GetRequiredService<IComputeDispatcherFactory>().Create("Isohyets"))
                {
                    dispatcher.AppendObservedCompute(time, time.AddHours(2), new[] { series });
                    dispatcher.Flush();
                }

                SpatialField map = (await series.GetDataSampleAsync(new InstantTimeSeriesQuery(time))).Value;
                // The cells are ordered by value, descending, and the first one is kept. The
                // assertion accepts (2,2) or any of its neighbours (1,1), (1,2) and (2,1), not an
                // exact cell.
                var wettest = (from x in Enumerable.Range(0, 3) from y in Enumerable.Range(0, 3) orderby map[x, y] descending select (x, y)).First();
                Assert.True(wettest.x >= 1 && wettest.y >= 1, $"wettest cell {wettest}");
                // The 11:00 hour is expected to be missing, not to hold a value.
                Assert.True((await series.GetDataSampleAsync(new InstantTimeSeriesQuery(time.AddHours(1)))).IsMissing);
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public async Task FlowIsGivenInTheUnitOfTheUserUnitsSetting()
        {
            // The host starts on the shipped Configuration.xml, which must define exactly one unit
            // with mnemonic l/s, or Single throws.
            ModuleHost host = await ModuleHostRun.StartAsync(ModuleHostRun.ShippedConfiguration);
            try
            {
                var store = host.ServiceProvider.GetRequiredService<IExecutionEntityStore>();
                Quantity flow = host.ServiceProvider.GetRequiredService<IQuantityService>().GetQuantity(StandardQuantities.Flow);
                Unit litresPerSecond = store.GetEntities<Unit>().Single(u => u.Mnemonic == "l/s");
                User user = await host.ServiceProvider.GetRequiredService<IUserManagementService>().GetCurrentUserAsync();
                // Under the key app.user.UNITS, the flow quantity is mapped to the l/s unit for
                // the current user.
                host.ServiceProvider.GetRequiredService<IUserSettingsService>().UpdateUserSettings(user.UserName, new UserSettings
                {
                    ["app.user.UNITS"] = new DisplayUnitsUserSettings { Units = new[] { new DisplayUnitUserSettings(flow.Id, litresPerSecond.Id) } },
                });

                var converter = host.ServiceProvider.GetRequiredService<IExtendedFormattedDataSampleConverter>();
                var formatted = converter.GetFormattedDataSample(flow, new DataSample<double>(new DateTime(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc), 0.25));

                // 0.25 is expected as 250, a factor of 1000 into l/s, compared to six decimal
                // places. The display text must end with the unit.
                Assert.Equal(250, formatted.Value, 6);
                Assert.EndsWith("l/s", formatted.DisplayValue);
            }
            finally
            {
                host.Close();
            }
        }
    }
}
