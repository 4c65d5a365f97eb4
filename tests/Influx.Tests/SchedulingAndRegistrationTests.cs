/*
 * Checks tasks and services the module creates from its configuration: a sequential scheduler
 * running an external script and then a PCA model, a Web API publication, a weather context, and a
 * time-series report over a flow meter. RunAsync starts a host on the given entities, runs the
 * test body with it and closes the host in finally. Entity looks up the host's loaded copy by Id,
 * so samples are saved to and read from the running instances. Most checks poll through
 * ModuleHostRun.PollAsync because results appear only after scheduled tasks run.
 */
using System.Net;
using FendaVia.Em2s;
using FendaVia.Em2s.Reporting.TimeSeries;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Example;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FendaVia.Influx.Tests
{
    /// <summary>Tasks and services the module schedules or registers from its configuration.</summary>
    public class SchedulingAndRegistrationTests
    {
        /// <summary>
        /// A one-second period makes scheduled tasks run soon after the host starts.
        /// </summary>
        private static readonly PeriodSpan EverySecond = new PeriodSpan(1, PeriodSpanUnit.Second);

        [Fact]
        public async Task SequentialSchedulerRunsItsTasksInOrderWhenItsTriggerSeriesChanges()
        {
            // The external model writes A and B at its time of forecast; the PCA model classifies them afterwards.
            string script = Path.Combine(Directory.CreateTempSubdirectory().FullName, "model.sh");
            // The script reads TimeOfForecast from RunInformation.txt in its working directory and
            // writes a single sample at that time to each output: 1 in a.csv and 0 in b.csv.
            File.WriteAllText(script, "#!/bin/sh\nt=$(sed -n 's/^TimeOfForecast: //p' RunInformation.txt)\n"
                + "printf 'Time,Value\\n%s,1\\n' \"$t\" > a.csv\nprintf 'Time,Value\\n%s,0\\n' \"$t\" > b.csv\n");
            // The script is run directly, so its owner must be able to execute it.
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            ScalarTimeSeries trigger = Series("Trigger"), a = Series("A"), b = Series("B");
            // The model's own scheduler is off, so it runs only as a step of the sequential
            // scheduler.
            var model = new ExternalModel { Name = "Model", CommandLine = script, InfluxScheduler = new InfluxSchedulerConfiguration { Enable = false } };
            model.Outputs.Add(new ExternalModelOutput { FileName = "a.csv", TimeSeries = a });
            model.Outputs.Add(new ExternalModelOutput { FileName = "b.csv", TimeSeries = b });
            // The inputs A = 1 and B = 0, centred on 0 and scaled by 1, lie inside the ±5 square
            // of the only group, whose type is LocalHigh.
            var pca = new PCAModel { Name = "PCA", CenteredVector = { 0, 0 }, ScalingVector = { 1, 1 }, SerializedEigenVector = "1,0,0,1", WeatherTypeTimeSeries = Series("Weather type") };
            pca.AggregatedInputs.Add(a);
            pca.AggregatedInputs.Add(b);
            pca.Groups.Add(new PCAGroup { Name = "High", GroupType = PCAGroupType.LocalHigh, Bounds = { new Vector2D(-5, -5), new Vector2D(5, -5), new Vector2D(5, 5), new Vector2D(-5, 5) } });
            var scheduler = new SequentialScheduler { Name = "Sequence", TimeSeriesTrigger = new TimeSeriesTriggerConfiguration { Enable = true, TimeSeries = { trigger } } };
            scheduler.Tasks.Add(model);
            scheduler.Tasks.Add(pca);

            await RunAsync(new EntityBase[] { trigger, a, b, model, pca, scheduler }, async host =>
            {
                // Writing a sample to the trigger series starts the scheduler's tasks in order,
                // the model first.
                Entity<ScalarTimeSeries>(host, trigger).Source.SaveDataSample(DateTimeHelper.UtcNowInSeconds.CreateRaw(1.0));

                // Polls until the PCA model has written a weather type within the last two hours.
                DataSample<double> type = await ModuleHostRun.PollAsync(() => Entity<PCAModel>(host, pca).WeatherTypeTimeSeries.GetDataSamples(DateTime.UtcNow.AddHours(-2), DateTime.UtcNow).LastOrDefault());
                Assert.Equal((double)PCAGroupType.LocalHigh, type.Value);
            });
        }

        [Fact]
        public async Task PublicationWebApiPostsTheSamplesOfItsSeries()
        {
            int port = ModuleHostRun.FreePort();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            ScalarTimeSeries outflow = Series("Outflow");
            var publication = new PublicationWebApi
            {
                Name = "PubApi",
                InfluxScheduler = new InfluxSchedulerConfiguration { Period = EverySecond },
                Repository = new PublicationRepositoryWebApi { Address = $"http://127.0.0.1:{port}/", ApiKey = "key" },
            };
            // The one-hour hindcast covers the sample saved ten minutes ago.
            publication.ScalarTimeSeries.Add(new PublicationScalarTimeSeriesOutput { Name = "Outflow", TimeSeries = outflow, HindcastDuration = TimeSpan.FromHours(1) });

            await RunAsync(new EntityBase[] { outflow, publication }, async host =>
            {
                Entity<ScalarTimeSeries>(host, outflow).Source.SaveDataSample(DateTimeHelper.UtcNowInSeconds.AddMinutes(-10).CreateRaw(42.5));

                // Each attempt waits up to 10 seconds for one request and answers it. It returns
                // the path and body only if the body holds 42.5, so earlier posts without the
                // sample are skipped.
                string request = await ModuleHostRun.PollAsync(async () =>
                {
                    HttpListenerContext call = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
                    string body = $"{call.Request.Url.AbsolutePath} {await new StreamReader(call.Request.InputStream).ReadToEndAsync()}";
                    call.Response.Close();
                    return body.Contains("42.5") ? body : null;
                });
                Assert.StartsWith("/api/DataPublication/SetDataSamplesOfDOuble {\"TimeSeriesName\":\"Outflow\"", request);
            });
        }

        [Fact]
        public async Task WeatherContextWritesItsStateWhenTheTaskManagerRunsIt()
        {
            ScalarTimeSeries rain = Series("Rain");
            var weather = new WeatherContext
            {
                Name = "Weather",
                InfluxScheduler = new InfluxSchedulerConfiguration { Period = EverySecond },
                LowPrecipitationRule = new WeatherContextDetectionRule { ForecastWindow = TimeSpan.Zero },
                HighPrecipitationRule = new WeatherContextDetectionRule { ForecastWindow = TimeSpan.Zero },
                PrecipitationContextTimeSeries = Series("Weather state"),
            };
            // Both samples of 2.0 lie above the rain threshold of 1 and below the heavy-rain
            // threshold of 10, which the test expects to read as WeatherState.Rain.
            weather.PrecipitationInputs.Add(new WeatherContextPrecipitationInput { TimeSeriesInput = rain, RainThreshold = 1, HeavyRainThreshold = 10 });

            await RunAsync(new EntityBase[] { rain, weather }, async host =>
            {
                DateTime now = DateTimeHelper.UtcNowInSeconds;
                Entity<ScalarTimeSeries>(host, rain).Source.SaveDataSamples(new[] { now.AddMinutes(-55).CreateRaw(2.0), now.AddMinutes(-5).CreateRaw(2.0) });

                ScalarTimeSeries state = Entity<WeatherContext>(host, weather).PrecipitationContextTimeSeries;
                // Polls until a Rain sample appears in the state series within the last hour.
                await ModuleHostRun.PollAsync(() => state.GetDataSamples(now.AddHours(-1), DateTime.UtcNow).LastOrDefault(s => s.Value == (double)WeatherState.Rain));
            });
        }

        [Fact]
        public async Task TimeSeriesReportOfAFlowMeterReadsItsSamplesThroughTheModuleProvider()
        {
            var meter = new FlowMeter { Name = "F9", Flow = new EmbeddedFlowAndVolumes { Name = "F9 flow and volumes", FlowTimeSeries = Series("F9 flow") } };

            await RunAsync(new EntityBase[] { meter }, async host =>
            {
                ScalarTimeSeries flow = Entity<FlowMeter>(host, meter).FlowTimeSeries;
                DateTime start = DateTimeHelper.UtcNowInSeconds.AddHours(-3);
                // Two samples at one and two hours after start, both inside the three-hour
                // interval of the report.
                flow.Source.SaveDataSamples(new[] { start.AddHours(1).CreateRaw(0.5), start.AddHours(2).CreateRaw(0.75) });
                var group = new TimeSeriesReportGroup { Name = "F9" };
                // The report refers to the series by Id only and reads its samples through the
                // host's provider.
                group.TimeSeries.Add(new ReportTimeSeries { Id = flow.Id });
                var report = new TimeSeriesReportGenerator { Groups = { group } };

                var generated = await report.GenerateAsync(host.ServiceProvider, new IntervalTime(start, start.AddHours(3)));

                // One group with one series, whose values must come back in time order.
                Assert.Equal(new[] { 0.5, 0.75 }, generated.Single().Series.Single().DataSamples.Select(s => s.Value.Value));
            });
        }

        private static ScalarTimeSeries Series(string name) => new ScalarTimeSeries { Name = name, Source = new ModelScalarDataSource() };

        /// <summary>
        /// Returns the host's loaded copy with the same Id; a null result stays null through the
        /// cast.
        /// </summary>
        private static T Entity<T>(ModuleHost host, EntityBase entity) where T : EntityBase
            => (T)host.ServiceProvider.GetRequiredService<IExecutionEntityStore>().GetEntityIfExists(entity.Id);

        /// <summary>Saves the entities as a configuration file, starts the module on it, runs <paramref name="test"/> and closes.</summary>
        private static async Task RunAsync(EntityBase[] entities, Func<ModuleHost, Task> test)
        {
            ModuleHost host = await ModuleHostRun.StartOnAsync(entities);
            try
            {
                await test(host);
            }
            finally
            {
                host.Close();
            }
        }
    }
}
