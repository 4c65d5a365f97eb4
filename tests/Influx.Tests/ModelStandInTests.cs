/*
 * Runs hydraulic and rainfall model entities through the host and checks derived results. The
 * first test builds a sewer's longitudinal profile from conduit geometry and node water levels.
 * The second sums raw rain per sub-catchment over an hour. The third checks rain accumulation
 * indicators on an area that has a rain setting. Samples are written straight into the sources of
 * the series, and results are read from services. WaitForRunAsync polls until a task has nothing
 * running.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Example;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.Sewer;
using Lordetro.Aquadvanced.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FendaVia.Influx.Tests
{
    /// <summary>The jobs that run on the stand-ins of the maker's network and rainfall models.</summary>
    public class ModelStandInTests
    {
        [Fact]
        public async Task SewerOnHydraulicModelGivesTheLongitudinalProfileOfItsConduits()
        {
            var model = new SewerNetworkModel { Name = "Sewer model" };
            // Ground levels fall by one metre per node: 20, 19, 18 and 17 for M0 to M3.
            SewerNetworkNode[] nodes = Enumerable.Range(0, 4).Select(i => new SewerNetworkNode { Name = "M" + i, Parent = model, GroundLevel = 20 - i }).ToArray();
            // Conduit i runs from node i to node i + 1. Lengths are 100, 200 and 300; inverts go
            // from 15 down to 14, then 14 to 13, then 13 to 12; the height is 2.
            SewerNetworkConduit[] conduits = Enumerable.Range(0, 3).Select(i => new SewerNetworkConduit
            {
                Name = "C" + i, Parent = model, UpstreamNode = nodes[i], DownstreamNode = nodes[i + 1],
                Length = 100 * (i + 1), UpstreamInvert = 15 - i, DownstreamInvert = 14 - i, Height = 2,
            }).ToArray();
            // The expected section order at the first assertion matches the order of LinkNames.
            var sewer = new Entities.Sewer { Name = "Main sewer", Model = model, LinkNames = { "C0", "C1", "C2" } };
            var time = new DateTime(2026, 5, 1, 12, 0, 0, DateTimeKind.Utc);
            ModuleHost host = await ModuleHostRun.StartOnAsync(new EntityBase[] { model, sewer }.Concat(nodes).Concat(conduits).ToArray());
            try
            {
                var store = host.ServiceProvider.GetRequiredService<IExecutionEntityStore>();
                foreach (SewerNetworkNode node in store.GetEntities<SewerNetworkNode>())
                {
                    // Each level is 4.5 below ground, giving 15.5, 14.5, 13.5 and 12.5, stamped
                    // five minutes before the profile time.
                    node.WaterLevelTimeSeries.Source.SaveDataSample(new DataSample<double>(time.AddMinutes(-5), node.GroundLevel - 4.5));
                }

                SewerProfile profile = host.ServiceProvider.GetRequiredService<ISewerLongitudinalProfileService>()
                    .GetSewerProfile(store.GetEntities<Entities.Sewer>().Single(), time);

                Assert.Equal(new[] { "C0", "C1", "C2" }, profile.Sections.Select(s => s.Name));
                Assert.Equal(new[] { 100.0, 200, 300 }, profile.Sections.Select(s => s.Length));
                // Upstream invert plus height: 15 + 2 = 17, then 16, then 15.
                Assert.Equal(new[] { 17.0, 16, 15 }, profile.Sections.Select(s => s.UpstreamRoof));
                // The upstream level comes from each conduit's upstream node and the downstream
                // level from the next node, one metre lower.
                Assert.Equal(new double?[] { 15.5, 14.5, 13.5 }, profile.Sections.Select(s => s.UpstreamLevel.Value));
                Assert.Equal(new double?[] { 14.5, 13.5, 12.5 }, profile.Sections.Select(s => s.DownstreamLevel.Value));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public async Task RainfallAggregationSumsTheRawRainOfEachSubCatchment()
        {
            var catchments = new CatchmentCollectionArea { Name = "Catchments" };
            var rainfall = new CatchmentRainfallModel { Name = "Rainfall", Catchment = catchments, TimeStep = TimeSpan.FromMinutes(5) };
            var aggregation = new RainFallAggregationModel { Name = "Hourly rain", Catchment = catchments, RainfallModel = rainfall };
            aggregation.Aggregations.Add(new RainFallAggregation { Name = "Rain 1h", AggregationFunction = AggregationFunction.Sum, InputDataType = DataSamplesTypes.Hindcast });
            ModuleHost host = await ModuleHostRun.StartOnAsync(new EntityBase[]
            {
                catchments, new Catchment { Name = "A", Parent = catchments }, new Catchment { Name = "B", Parent = catchments }, rainfall, aggregation,
            });
            try
            {
                var store = host.ServiceProvider.GetRequiredService<IExecutionEntityStore>();
                var taskManager = host.ServiceProvider.GetRequiredService<ITaskManager>();
                Guid taskId = taskManager.GetTasks().Single(t => t.Name == aggregation.Name).Id;
                // Waits for any run already going on the aggregation task to end before the
                // samples are saved.
                await WaitForRunAsync(taskManager, taskId);
                // The time now, in whole seconds, is the time the result is read at below.
                DateTime now = DateTimeHelper.UtcNowInSeconds;
                OldRainfallCoreModelOutput[] outputs = store.GetEntities<CatchmentRainfallModel>().Single().GetModelOutputs(store.Entities);
                foreach (OldRainfallCoreModelOutput output in outputs)
                {
                    // A gets 1 at 40 minutes ago and 2 at 10 minutes ago, summing to 3. B gets 4
                    // and 2, summing to 6.
                    output.RawRainTimeSeries.Source.SaveDataSamples(new[]
                    {
                        new DataSample<double>(now.AddMinutes(-40), output.SubCatchmentTag == "A" ? 1 : 4),
                        new DataSample<double>(now.AddMinutes(-10), 2),
                    });
                }

                taskManager.StartNewTask(taskId, new TaskServiceExecutionOptions());
                await WaitForRunAsync(taskManager, taskId);

                Assert.Equal(new[] { "A", "B" }, outputs.Select(o => o.SubCatchmentTag).OrderBy(t => t));
                // Keyed by sub-catchment name, with the sample at the current second as the value.
                // ToDictionary throws if two series share a sub-catchment name.
                var rain = store.GetEntities<ScalarTimeSeries>().Where(s => s.Source is RainFallAggregationSource)
                    .ToDictionary(s => ((RainFallAggregationOutput)s.Parent).SubCatchment.Name, s => s.GetDataSample(DateTimeHelper.UtcNowInSeconds).Value);
                Assert.Equal(3.0, rain["A"]);
                Assert.Equal(6.0, rain["B"]);
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public async Task RainSettingOnRainfallModelGivesTheAreaItsRawRainThatItsIndicatorSums()
        {
            var model = new AreaRainfallModel { Name = "Radar model" };
            model.Inputs.Add(new AreaRainfallInput { Name = "Radar" });
            var area = new GeographicArea { Name = "Rain area" };
            // The enabled setting ties the area to the rainfall model and its Radar input.
            area.AttachedProperties.Add(new RainSetting { Enable = true, RainfallModel = model });
            var day = new DateTime(2026, 5, 1, 0, 0, 0, DateTimeKind.Utc);
            ModuleHost host = await ModuleHostRun.StartOnAsync(model, area);
            try
            {
                var store = host.ServiceProvider.GetRequiredService<IExecutionEntityStore>();
                GeographicArea rainArea = store.GetEntities<GeographicArea>().Single();
                ScalarTimeSeries rawRain = rainArea.GetRawRainTimeSeries();
                // Samples at 12 hours before the day starts (3.0), and at 06:00 (1.5) and 07:00
                // (2.5) on that day.
                rawRain.Source.SaveDataSamples(new[] { new DataSample<double>(day.AddHours(-12), 3.0), new DataSample<double>(day.AddHours(6), 1.5), new DataSample<double>(day.AddHours(7), 2.5) });

                IEnumerable<DataSample<double>> accumulation = await host.ServiceProvider.GetRequiredService<IIndicatorManager>()
                    .GetScalarIndicatorDataAsync(RainAreaIndicators.RainAccumulationIndicator, rainArea.Id, day, day.AddDays(1), null, null);

                // The attached series is named after the area id, the model id and the input name,
                // joined by underscores.
                Assert.NotNull(rainArea.GetAttachedScalarTimeSeries($"{rainArea.Id}_{model.Id}_Radar"));
                Assert.NotNull(rainArea.GetWeatherTimeSeries());
                // Only the two samples inside the day count: 1.5 + 2.5 = 4.0.
                Assert.Equal(4.0, Assert.Single(accumulation).Value);
                // On the first of the month, yesterday's rain lies in the month before.
                IEnumerable<DoubleNamedValue> calendar = await host.ServiceProvider.GetRequiredService<IIndicatorManager>()
                    .GetInstantIndicatorDataAsync(RainAreaIndicators.CalendarRainAccumulationKpiIndicator, rainArea.Id, day, day.AddHours(8));
                DoubleNamedValue yesterday = calendar.Single(v => v.Name == "Yesterday");
                // The 3.0 sample, 12 hours before the day starts, is the only one in Yesterday.
                Assert.Equal(3.0, yesterday.Value);
                // Sent to clients through the data contract serializer, the value keeps its name and time.
                var sent = SerializationHelper.DeserializeWithDataContract<DoubleNamedValue>(SerializationHelper.SerializeWithDataContract(yesterday));
                // The name, the time and the value are compared as one tuple after the round trip.
                Assert.Equal((yesterday.Name, yesterday.Time, 3.0), (sent.Name, sent.Time, sent.Value));
            }
            finally
            {
                host.Close();
            }
        }

        private static Task WaitForRunAsync(ITaskManager taskManager, Guid taskId)
            => ModuleHostRun.WaitUntilAsync(() => !taskManager.GetTasks().Single(t => t.Id == taskId).HasRunningTasks);
    }
}
