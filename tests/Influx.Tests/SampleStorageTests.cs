/*
 * Checks samples and forecasts against the module's database. Values saved through the operations
 * service, plus one forecast, must read back after a restart, along with the hourly sum computed
 * from them. A purge strategy must remove rows older than its retention, but not the rows of an
 * offline simulation container. Rows counts rows straight in SQL, joining through the series'
 * instances.
 */
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Example;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FendaVia.Influx.Tests
{
    /// <summary>Samples and forecasts are rows of the module's database: saved, read back after a restart, purged.</summary>
    public class SampleStorageTests
    {
        /// <summary>An hour that is over (yesterday 10:00 UTC).</summary>
        private static readonly DateTime Hour = DateTime.SpecifyKind(DateTime.UtcNow.Date.AddDays(-1).AddHours(10), DateTimeKind.Utc);

        [Fact]
        public async Task FlowSamplesTheirHourlySumAndAForecastAreReadBackAfterARestart()
        {
            // A manual source, so the samples come only from the saves below.
            var flow = new ScalarTimeSeries { Name = "F1 flow", Source = new ManualScalarDataSource() };
            var meter = new FlowMeter { Name = "Flow meter F1", Flow = new EmbeddedFlowAndVolumes { FlowTimeSeries = flow } };
            // Sums the flow over each hour.
            var sum = new ScalarTimeSeries { Name = "F1 hourly sum", ComputeMethod = new PeriodicAggregation { InputTimeSeries = flow, AggregationFunction = PeriodicAggregationFunction.Sum } };
            string file = await ModuleHostRun.SaveConfigurationAsync(meter, sum);
            ModuleHost host = await ModuleHostRun.StartAsync(file);
            var operations = host.ServiceProvider.GetRequiredService<ITimeSeriesOperationsService>();
            // Samples at 0, 20 and 40 minutes past Hour, each value equal to its minute.
            foreach (int minutes in new[] { 0, 20, 40 })
            {
                await operations.SaveSampleAsync(new SaveDoubleSampleQuery { TimeSeries = Get(host, flow), Time = Hour.AddMinutes(minutes), Value = minutes });
            }
            // One forecast issued at Hour, holding the value 7 at one hour later.
            await Get(host, flow).SaveForecastDataSamplesAsync(new ForecastDataSamples<double>(new Forecast(Hour), new[] { Hour.AddHours(1).CreateRaw(7d) }));
            host.Close();

            host = await ModuleHostRun.StartAsync(file);
            try
            {
                ScalarTimeSeries loaded = Get(host, flow);
                IReadOnlyList<DataSample<double>> samples = await loaded.GetDataSamplesAsync(new IntervalTimeSeriesQuery(Hour, Hour.AddHours(1)));
                // Returns the latest sample at or before 30 minutes past, which is the 20-minute
                // sample.
                DataSample<double> instant = await loaded.GetDataSampleAsync(new InstantTimeSeriesQuery(Hour.AddMinutes(30)));
                // The hourly sum 0 + 20 + 40 = 60 is stamped at the start of the hour.
                DataSample<double> hourly = await Get(host, sum).GetDataSampleAsync(new InstantTimeSeriesQuery(Hour));
                Forecast forecast = Assert.Single(await loaded.GetForecastsAsync(new ForecastIntervalQuery(Hour.AddDays(-1), Hour.AddDays(1))));
                ForecastDataSamples<double> forecastSamples = await loaded.GetForecastDataSamplesAsync(new TimeSeriesForecastDataIntervalQuery(forecast.Time, new IntervalTimeSeriesQuery(Hour, Hour.AddHours(2))));

                Assert.Equal(new[] { 0d, 20d, 40d }, samples.Select(s => s.Value));
                Assert.Equal((Hour.AddMinutes(20), 20d), (instant.Time, instant.Value));
                Assert.Equal((Hour, 60d), (hourly.Time, hourly.Value));
                Assert.Equal((Hour.AddHours(1), 7d), (forecastSamples.DataSamples.Single().Time, forecastSamples.DataSamples.Single().Value));
                // The three saved samples. The forecast value is counted in another table.
                Assert.Equal(3, Rows(host, "TimeSeriesDataSampleDouble", flow.Id));
            }
            finally
            {
                host.Close();
                File.Delete(file);
            }
        }

        [Fact]
        public async Task PurgeDeletesTheSamplesAndForecastsOlderThanTheRetention()
        {
            var raw = new ScalarTimeSeries { Name = "Level", Source = new ManualScalarDataSource() };
            // Samples and forecasts both keep two days.
            var retention = new PurgeStrategyItem { EnableObservedPurge = true, ObservedRetention = TimeSpan.FromDays(2), EnableForecastPurge = true, ForecastRetention = TimeSpan.FromDays(2) };
            ModuleHost host = await ModuleHostRun.StartOnAsync(raw, new PurgeStrategy { Name = "Purge", AcquiredScalarData = retention });
            try
            {
                ScalarTimeSeries loaded = Get(host, raw);
                // old is four days before Hour, past the retention. Hour falls on the day before
                // today, so recent is under two days old.
                DateTime old = Hour.AddDays(-4), recent = Hour;
                await loaded.SaveDataSamplesAsync(new[] { old.CreateRaw(1d), recent.CreateRaw(2d) });
                foreach (DateTime time in new[] { old, recent })
                {
                    await loaded.SaveForecastDataSamplesAsync(new ForecastDataSamples<double>(new Forecast(time), new[] { time.AddHours(1).CreateRaw(3d) }));
                }
                var tasks = host.ServiceProvider.GetRequiredService<ITaskManager>();

                tasks.StartNewTask(tasks.GetTasks().Single(t => t.Name == "Purge").Id, new TaskServiceExecutionOptions());

                // Polls until the purge leaves one sample row and one forecast row for this
                // series.
                Assert.True(await ModuleHostRun.WaitUntilAsync(() => Rows(host, "TimeSeriesDataSampleDouble", raw.Id) == 1 && Rows(host, "TimeSeriesForecastDouble", raw.Id) == 1));
                Assert.Equal(recent, (await loaded.GetDataSamplesAsync(new IntervalTimeSeriesQuery(old, recent))).Single().Time);
                Assert.Equal(recent, (await loaded.GetForecastsAsync(new ForecastIntervalQuery(old, recent))).Single().Time);

                // An offline simulation's container made after the first run is left alone by the next run.
                TimeSeriesDataContainer offline = await host.ServiceProvider.GetRequiredService<ITimeSeriesDataContainerManager>().CreateAsync("OfflineSimulation_1");
                var samples = host.ServiceProvider.GetRequiredService<ITimeSeriesManager>();
                // The offline container gets its own old sample, with value 4.
                await samples.SaveDataSamplesAsync(new[] { new TimeSeriesDataSamples<double>(loaded, new[] { old.CreateRaw(4d) }) }, offline);
                // old is saved again in the main container. With the offline sample and recent,
                // the series has 3 rows.
                await loaded.SaveDataSamplesAsync(new[] { old.CreateRaw(1d) });

                tasks.StartNewTask(tasks.GetTasks().Single(t => t.Name == "Purge").Id, new TaskServiceExecutionOptions());

                Assert.True(await ModuleHostRun.WaitUntilAsync(() => Rows(host, "TimeSeriesDataSampleDouble", raw.Id) < 3));
                // Only the main container's old sample is removed: 3 rows become 2.
                Assert.Equal(2, Rows(host, "TimeSeriesDataSampleDouble", raw.Id));
            }
            finally
            {
                host.Close();
            }
        }

        private static ScalarTimeSeries Get(ModuleHost host, ScalarTimeSeries series)
            => host.ServiceProvider.GetRequiredService<IEntityStore>().Get<ScalarTimeSeries>(series.Id);

        /// <summary>The rows of a table of the module's database that belong to the series (through its instance).</summary>
        private static int Rows(ModuleHost host, string table, Guid seriesId)
        {
            using var connection = new SqlConnection(host.Settings.GetConnectionString("DefaultEm2sRepository"));
            connection.Open();
            // The table name goes into the SQL text in brackets, and the series id is passed as a
            // parameter.
            using var command = new SqlCommand($"SELECT COUNT(*) FROM [{table}] T INNER JOIN [TimeSeriesInstance] I ON T.[InstanceId] = I.[Id] WHERE I.[TimeSeriesId] = @id", connection);
            command.Parameters.AddWithValue("@id", seriesId);
            // ExecuteScalar returns the count as an object, which is converted to int.
            return Convert.ToInt32(command.ExecuteScalar());
        }
    }
}
