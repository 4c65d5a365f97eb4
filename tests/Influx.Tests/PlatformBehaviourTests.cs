/*
 * Exercises module jobs that need a running host. Each test builds entities in memory, starts a
 * host on them through ModuleHostRun, takes the copies the host loaded from the entity store,
 * writes samples through ITimeSeriesOperationsService and reads what the platform derived from
 * them. Hosts are closed in finally blocks, so a failed assertion still shuts them down. The mail
 * test also runs a one-connection SMTP sink on a loopback port, which ReceiveMailAsync answers.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Example;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FendaVia.Influx.Tests
{
    /// <summary>The module's jobs that rest on the platform: what depends on saved samples is recomputed, coded compute
    /// methods work after a load from file, saved samples raise alarms.</summary>
    public class PlatformBehaviourTests
    {
        /// <summary>An hour that is over (yesterday 10:00 UTC).</summary>
        private static readonly DateTime Hour = DateTime.SpecifyKind(DateTime.UtcNow.Date.AddDays(-1).AddHours(10), DateTimeKind.Utc);

        [Fact]
        public async Task ManualSaveRecomputesThePeriodicAggregationOverIt()
        {
            var raw = new ScalarTimeSeries { Name = "Raw", Source = new ManualScalarDataSource() };
            var sum = new ScalarTimeSeries
            {
                Name = "Hourly sum",
                ComputeMethod = new PeriodicAggregation { InputTimeSeries = raw, AggregationFunction = PeriodicAggregationFunction.Sum },
            };
            // The host works on its own loaded copies, so later calls look entities up by Id in
            // IEntityStore instead of using raw and sum directly.
            ModuleHost host = await ModuleHostRun.StartOnAsync(raw, sum);
            try
            {
                var store = host.ServiceProvider.GetRequiredService<IEntityStore>();
                // Three samples inside the same hour, each valued at its minute: 0, 20 and 40.
                foreach (int minutes in new[] { 0, 20, 40 })
                {
                    await host.ServiceProvider.GetRequiredService<ITimeSeriesOperationsService>().SaveSampleAsync(
                        new SaveDoubleSampleQuery { TimeSeries = store.Get<ScalarTimeSeries>(raw.Id), Time = Hour.AddMinutes(minutes), Value = minutes });
                }

                // Asking at the hour's start reads the aggregate for that hour, which the saves
                // must have caused to be recomputed.
                DataSample<double> hourly = await store.Get<ScalarTimeSeries>(sum.Id).GetDataSampleAsync(new InstantTimeSeriesQuery(Hour));

                // Sum over the hour: 0 + 20 + 40 = 60, stamped at the hour's start.
                Assert.Equal((Hour, 60d), (hourly.Time, hourly.Value));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public async Task GateLoadedFromFileComputesItsOpeningPercentage()
        {
            var gate = new RectangularGate
            {
                Name = "Gate G1",
                HundredPercentOpenPosition = 2,
                GatePositionTimeSeries = new ScalarTimeSeries { Name = "G1 position", Source = new ManualScalarDataSource() },
                OpenedLimitSwitchTimeSeries = new ScalarTimeSeries { Name = "G1 opened", Source = new ManualScalarDataSource() },
                ClosedLimitSwitchTimeSeries = new ScalarTimeSeries { Name = "G1 closed", Source = new ManualScalarDataSource() },
            };
            ModuleHost host = await ModuleHostRun.StartOnAsync(gate);
            try
            {
                // Uses the gate as loaded from the saved file, so its computed series comes from
                // the host rather than from the object built above.
                var loaded = host.ServiceProvider.GetRequiredService<IEntityStore>().Get<RectangularGate>(gate.Id);
                await host.ServiceProvider.GetRequiredService<ITimeSeriesOperationsService>().SaveSampleAsync(
                    new SaveDoubleSampleQuery { TimeSeries = loaded.GatePositionTimeSeries, Time = Hour, Value = 1 });

                DataSample<double> percent = await loaded.ComputedGatePercentPositionTimeSeries.GetDataSampleAsync(new InstantTimeSeriesQuery(Hour));

                // Position 1 with HundredPercentOpenPosition 2 gives 1 / 2 = 0.5.
                Assert.Equal((Hour, 0.5), (percent.Time, percent.Value));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public async Task AlarmMetBySavedSamplesMakesTheAlertTaskSendItsMail()
        {
            // Port 0 lets the system pick a free loopback port; SmtpSettings reads the chosen port
            // back from LocalEndpoint.
            var smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            IConfiguration settings = SmtpSettings(smtp);
            var flow = new ScalarTimeSeries { Name = "F1 flow", Source = new ManualScalarDataSource() };
            // The alert's condition matches on the mnemonic A1, and the saved value of 10 is above
            // the threshold of 5.
            flow.Alarms.Add(new ScalarTimeSeriesAlarm { Name = "F1 high flow", Mnemonic = "A1", Conditions = { new ThresholdAlarmCondition { Threshold = 5 } } });
            var alert = new MailAlert
            {
                Name = "F1 alert",
                DetectionDelay = TimeSpan.Zero,
                Recipients = { "ops@example.org" },
                Conditions = { new AlertQueryAlarmMnemonic { Mnemonic = "A1" } },
                BodyWhenAlertStarts = new AlertMessageBody { Send = true, Body = "F1 flow is high" },
            };
            ModuleHost host = await ModuleHostRun.StartOnAsync(settings, flow, alert);
            try
            {
                // Started before the sample is saved, so the sink is already accepting when the
                // alert task connects.
                Task<string> mail = ReceiveMailAsync(smtp);
                await host.ServiceProvider.GetRequiredService<ITimeSeriesOperationsService>().SaveSampleAsync(new SaveDoubleSampleQuery
                {
                    TimeSeries = host.ServiceProvider.GetRequiredService<IEntityStore>().Get<ScalarTimeSeries>(flow.Id),
                    Time = DateTimeHelper.UtcNowInSeconds.AddMinutes(-5),
                    Value = 10,
                });
                var tasks = host.ServiceProvider.GetRequiredService<ITaskManager>();

                // The alert task is found by its name and started by hand rather than waiting for
                // its schedule.
                tasks.StartNewTask(tasks.GetTasks().Single(t => t.Name == "Alert task name").Id, new TaskServiceExecutionOptions());

                // Waits up to 30 seconds for the whole SMTP exchange; mail.Result is read only
                // after the wait has succeeded.
                Assert.True(mail.Wait(TimeSpan.FromSeconds(30)), "No mail reached the SMTP sink.");
                Assert.Contains("Subject: F1 alert", mail.Result);
                Assert.Contains("ops@example.org", mail.Result);
            }
            finally
            {
                host.Close();
                smtp.Stop();
            }
        }

        /// <summary>The test settings, with mail sent through the SMTP sink <paramref name="smtp"/>.</summary>
        internal static IConfiguration SmtpSettings(TcpListener smtp) => new ConfigurationBuilder().AddConfiguration(ModuleHostRun.Settings).AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Influx:Smtp:ServerAddress"] = "127.0.0.1",
            ["Influx:Smtp:Port"] = ((IPEndPoint)smtp.LocalEndpoint).Port.ToString(),
            ["Influx:Smtp:FromAddress"] = "influx@example.org",
        }).Build();

        /// <summary>Answers one SMTP dialogue and returns the mail's data (headers and body).</summary>
        internal static async Task<string> ReceiveMailAsync(TcpListener listener)
        {
            using TcpClient client = await listener.AcceptTcpClientAsync();
            using NetworkStream stream = client.GetStream();
            // ASCII both ways, with CRLF line ends and AutoFlush, so each reply reaches the client
            // as soon as it is written.
            using var reader = new StreamReader(stream, Encoding.ASCII);
            using var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
            await writer.WriteLineAsync("220 sink");
            var data = new StringBuilder();
            bool inData = false;
            // Reads command lines until QUIT, or until the client closes the connection and
            // ReadLineAsync returns null.
            for (string line = await reader.ReadLineAsync(); line != null; line = await reader.ReadLineAsync())
            {
                // While inside DATA, every line except the lone "." terminator is kept as part of
                // the mail.
                if (inData && line != ".")
                {
                    data.AppendLine(line);
                    continue;
                }
                // Toggles data mode: a DATA command outside data mode sets it, and the "." line
                // inside data mode clears it, because !inData is then false.
                inData = !inData && line.StartsWith("DATA");
                // Replies 354 to DATA, 221 to QUIT and 250 to anything else, including the
                // greeting, MAIL, RCPT and the "." that ends the data.
                await writer.WriteLineAsync(inData ? "354 Go on" : line.StartsWith("QUIT") ? "221 Bye" : "250 OK");
                if (line.StartsWith("QUIT"))
                {
                    break;
                }
            }
            // Only the DATA lines are returned and the RCPT commands are not, so the recipient
            // check in the test relies on the headers inside the data.
            return data.ToString();
        }
    }
}
