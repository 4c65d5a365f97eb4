/*
 * Runs single models on small configurations built in code and checks the values they write. The
 * cases are a PCA model sorting hours into groups, a weather indicator over a series with no rain,
 * a forecast condition model over two forecasts, and inverse-distance interpolation between
 * spatial grids. Each test builds entities, starts a host on them and works on the host's copies
 * fetched by id through Get. It feeds inputs, starts the model through RunTask or a compute
 * dispatcher, and where the run is asynchronous polls for output before asserting. Hour is a past
 * whole hour, so every sample is stamped in the past.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Entities.PerformanceIndicator;
using FendaVia.Influx.Example;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.TimeSeries;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FendaVia.Influx.Tests
{
    /// <summary>Models that gave wrong results through a slip in their code.</summary>
    public class ModelSlipTests
    {
        /// <summary>An hour that is over (yesterday 10:00 UTC).</summary>
        private static readonly DateTime Hour = DateTime.SpecifyKind(DateTime.UtcNow.Date.AddDays(-1).AddHours(10), DateTimeKind.Utc);

        [Fact]
        public async Task PcaModelSavesTheClassOfEachHourInItsWeatherTypeSeries()
        {
            ScalarTimeSeries a = Series("A"), b = Series("B");
            // With zero centering, unit scaling and an eigenvector string laid out like a 2 by 2
            // identity matrix, the test expects each hour to sit at its raw (A, B) point.
            var pca = new PCAModel { Name = "PCA", CenteredVector = { 0, 0 }, ScalingVector = { 1, 1 }, SerializedEigenVector = "1,0,0,1" };
            pca.AggregatedInputs.Add(a);
            pca.AggregatedInputs.Add(b);
            // High spans x from 0 to 5 and Low spans x from -5 to 0, both for y from -5 to 5.
            pca.Groups.Add(new PCAGroup { Name = "High", GroupType = PCAGroupType.LocalHigh, Bounds = { new Vector2D(0, -5), new Vector2D(5, -5), new Vector2D(5, 5), new Vector2D(0, 5) } });
            pca.Groups.Add(new PCAGroup { Name = "Low", GroupType = PCAGroupType.LocalLow, Bounds = { new Vector2D(-5, -5), new Vector2D(0, -5), new Vector2D(0, 5), new Vector2D(-5, 5) } });
            ModuleHost host = await ModuleHostRun.StartOnAsync(a, b, pca);
            try
            {
                var operations = host.ServiceProvider.GetRequiredService<ITimeSeriesOperationsService>();
                // A takes 2, -2 and 2 over the three hours while B stays 1, giving the points
                // (2,1), (-2,1) and (2,1): High, Low, High.
                double[] inputs = { 2, -2, 2 };
                for (int h = 0; h < 3; h++)
                {
                    await operations.SaveSampleAsync(new SaveDoubleSampleQuery { TimeSeries = Get<ScalarTimeSeries>(host, a), Time = Hour.AddHours(h), Value = inputs[h] });
                    await operations.SaveSampleAsync(new SaveDoubleSampleQuery { TimeSeries = Get<ScalarTimeSeries>(host, b), Time = Hour.AddHours(h), Value = 1 });
                }
                PCAModel model = Get<PCAModel>(host, pca);

                RunTask(host, "PCA");

                // The window ends one minute after now so that a sample stamped during the run is
                // included. Polling waits until the fault series has one.
                await ModuleHostRun.PollAsync(() => model.ExecutionFaultTimeSeries.GetDataSamples(Hour, DateTime.UtcNow.AddMinutes(1)).LastOrDefault());
                // Exactly one fault sample, equal to 0, is expected in the window.
                Assert.Equal(new[] { 0d }, model.ExecutionFaultTimeSeries.GetDataSamples(Hour, DateTime.UtcNow.AddMinutes(1)).Select(s => s.Value));
                // The assertion expects the two High hours as 1 and the Low hour as 0.
                Assert.Equal(new[] { 1d, 0d, 1d }, model.WeatherTypeTimeSeries.GetDataSamples(Hour, Hour.AddHours(2)).Select(s => s.Value));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public async Task WeatherIndicatorSavesAnHourWithoutRainAsDryWeather()
        {
            ScalarTimeSeries rain = Series("Rain");
            var scheduler = new PerformanceIndicatorScheduler { Name = "Performance" };
            // No rain sample is ever saved for this series.
            var weather = new WeatherIndicator { Name = "Weather", Parent = scheduler, RawRainTimeSeries = rain };
            ModuleHost host = await ModuleHostRun.StartOnAsync(rain, scheduler, weather);
            try
            {
                WeatherIndicator indicator = Get<WeatherIndicator>(host, weather);

                RunTask(host, "Performance");

                DataSample<double> weatherType = await ModuleHostRun.PollAsync(() => indicator.WeatherTypeTimeSeries.GetDataSamples(Hour, DateTime.UtcNow.AddMinutes(1)).LastOrDefault());
                // With no rain in the window, the weather type must come out as 1.
                Assert.Equal(1d, weatherType.Value);
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public async Task ForecastConditionStartsEachForecastTimeFromTheDefaultValue()
        {
            ScalarTimeSeries level = Series("Level"), output = Series("Condition");
            var model = new ForecastConditionModel { Name = "Condition", Enable = true, DefaultValue = 0, OutputTimeSeries = output };
            model.Conditions.Add(new ForecastConditionThresholdInput { TimeSeries = level, ThresholdValue = 2, Condition = ForecastConditionThresholdCondition.GreaterOrEqual, OutputValue = 5 });
            ModuleHost host = await ModuleHostRun.StartOnAsync(level, output, model);
            try
            {
                ScalarTimeSeries loaded = Get<ScalarTimeSeries>(host, level);
                // The first forecast, issued at Hour, has levels 1, 3 and 3. The second, issued an
                // hour later, has 1, 1 and 1. The threshold is 2 or more with output 5, and the
                // default is 0. So the first forecast gives 5, and the second gives 0 only if it
                // does not carry over the earlier 5.
                foreach ((DateTime time, double[] values) in new[] { (Hour, new[] { 1d, 3, 3 }), (Hour.AddHours(1), new[] { 1d, 1, 1 }) })
                {
                    // Index i puts the values at 1, 2 and 3 hours after each forecast time.
                    await loaded.SaveForecastDataSamplesAsync(new ForecastDataSamples<double>(new Forecast(time), values.Select((v, i) => time.AddHours(i + 1).CreateRaw(v)).ToArray()));
                    // The using var declaration disposes the dispatcher at the end of each pass,
                    // after the compute is appended.
                    using var dispatcher = host.ServiceProvider.GetRequiredService<IComputeDispatcherFactory>().Create("Forecasts");
                    dispatcher.AppendForecastCompute(time, time.AddHours(3), time, loaded);
                }

                RunTask(host, "Forecast condition");

                ScalarTimeSeries result = Get<ScalarTimeSeries>(host, output);
                // Skip(1) waits for the second output sample, at Hour plus one hour, before the
                // two values are compared.
                await ModuleHostRun.PollAsync(() => result.GetDataSamples(Hour, Hour.AddHours(1)).Skip(1).FirstOrDefault());
                Assert.Equal(new[] { 5d, 0d }, result.GetDataSamples(Hour, Hour.AddHours(1)).Select(s => s.Value));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public async Task InverseDistanceInterpolationRisesWestToEastLikeItsInput()
        {
            // Both grids start at the same point. The fine grid halves the spacing and doubles the
            // rows and columns, so it covers the same area.
            var coarse = new RectangularRegularySpacedSpatialGrid { Name = "Coarse", Rows = 2, Columns = 4, HorizontalFirstPoint = 2, VerticalFirstPoint = 48, HorizontalIncrement = 0.1, VerticalIncrement = 0.1 };
            var fine = new RectangularRegularySpacedSpatialGrid { Name = "Fine", Rows = 4, Columns = 8, HorizontalFirstPoint = 2, VerticalFirstPoint = 48, HorizontalIncrement = 0.05, VerticalIncrement = 0.05 };
            var input = new SpatialTimeSeries { Name = "Coarse rain", SpatialGrid = coarse, Source = new ModelSpatialDataSource() };
            var interpolated = new SpatialTimeSeries
            {
                Name = "Fine rain",
                SpatialGrid = fine,
                ComputeMethod = new SpatialToSpatialInterpolationInstantMethod { InputTimeSeries = input, Interpoler = new SpatialToSpatialIDWSpatialField { Power = 2, MaxNeighbors = 4 } },
            };
            // A grid of more than 32767 cells, an ordinary size for a raster, gets its cell dependencies saved too.
            var large = new RectangularRegularySpacedSpatialGrid { Name = "Large", Rows = 128, Columns = 256, HorizontalFirstPoint = 2, VerticalFirstPoint = 48, HorizontalIncrement = 0.0015625, VerticalIncrement = 0.0015625 };
            // 128 rows times 256 columns is 32768 cells.
            var interpolatedLarge = new SpatialTimeSeries
            {
                Name = "Large rain",
                SpatialGrid = large,
                ComputeMethod = new SpatialToSpatialInterpolationInstantMethod { InputTimeSeries = input, Interpoler = new SpatialToSpatialIDWSpatialField { Power = 2, MaxNeighbors = 4 } },
            };
            ModuleHost host = await ModuleHostRun.StartOnAsync(coarse, fine, large, input, interpolated, interpolatedLarge);
            try
            {
                // Four columns by two rows, each cell holding its column index, so the input rises
                // from 0 in the west to 3 in the east.
                var field = new SpatialField(4, 2);
                for (int x = 0; x < 4; x++)
                {
                    field[x, 0] = field[x, 1] = x;
                }
                // An hour later only the south-west cell has rain: the cells whose neighbours have none get none either.
                var sparse = new SpatialField(4, 2);
                sparse[0, 0] = 1;
                // The results are read right after this block, with no polling.
                using (var dispatcher = host.ServiceProvider.GetRequiredService<IComputeDispatcherFactory>().Create("Rain model"))
                {
                    Get<SpatialTimeSeries>(host, input).Source.SaveDataSample(InfluxDataSampleHelper.CreateRaw(Hour, field));
                    Get<SpatialTimeSeries>(host, input).Source.SaveDataSample(InfluxDataSampleHelper.CreateRaw(Hour.AddHours(1), sparse));
                    dispatcher.AppendObservedCompute(Hour, Hour.AddHours(1), Get<SpatialTimeSeries>(host, input));
                }

                SpatialField result = Get<SpatialTimeSeries>(host, interpolated).GetDataSamples(Hour, Hour).Single().Value;

                // Row 1 of the fine grid, columns 0 to 7. The values mirror each other about 1.5,
                // the middle of the 0 to 3 input: 0.14 and 2.86, 0.26 and 2.74, and so on, each
                // pair adding up to 3.
                Assert.Equal(new[] { 0.14, 0.26, 0.89, 1.11, 1.89, 2.11, 2.74, 2.86 }, Enumerable.Range(0, 8).Select(x => Math.Round(result[x, 1].Value, 2)));
                // Cell [7, 3] is the corner farthest from the one rainy input cell at [0, 0].
                Assert.Null(Get<SpatialTimeSeries>(host, interpolated).GetDataSamples(Hour.AddHours(1), Hour.AddHours(1)).Single().Value[7, 3]);
                // The large grid must also get exactly one interpolated sample at Hour.
                Assert.Single(Get<SpatialTimeSeries>(host, interpolatedLarge).GetDataSamples(Hour, Hour));
            }
            finally
            {
                host.Close();
            }
        }

        private static ScalarTimeSeries Series(string name) => new ScalarTimeSeries { Name = name, Source = new ModelScalarDataSource() };

        /// <summary>
        /// Returns the entity with the built entity's id from the host's store, the copy the host
        /// works on.
        /// </summary>
        private static T Get<T>(ModuleHost host, EntityBase entity) where T : EntityBase
            => host.ServiceProvider.GetRequiredService<IEntityStore>().Get<T>(entity.Id);

        private static void RunTask(ModuleHost host, string name)
        {
            var tasks = host.ServiceProvider.GetRequiredService<ITaskManager>();
            // Single throws if no task or several tasks carry this name. The task starts with
            // default options.
            tasks.StartNewTask(tasks.GetTasks().Single(t => t.Name == name).Id, new TaskServiceExecutionOptions());
        }
    }
}
