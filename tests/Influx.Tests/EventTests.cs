/*
 * Tests for events and hydraulic events on a module host. One checks that closing a detected event
 * sends the type's close message to each recipient, read from a local TcpListener. The other
 * checks that a hydraulic event saved through its manager comes back by Id with its reference
 * value.
 */
using System.Net;
using System.Net.Sockets;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Events;
using FendaVia.Influx.Example;
using FendaVia.Influx.HydraulicEvent;
using FendaVia.Influx.TimeSeries;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using HydraulicEventEntity = FendaVia.Influx.SpecializedRepositories.HydraulicEvent;

namespace FendaVia.Influx.Tests
{
    /// <summary>Events changed by hand and hydraulic events read back.</summary>
    public class EventTests
    {
        [Fact]
        public async Task ClosingAnEventSendsTheCloseMessageToEachRecipient()
        {
            // Port 0 lets the system pick a free loopback port. The listener is handed to
            // PlatformBehaviourTests.SmtpSettings, and the mails are read from it below.
            var smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            IConfiguration settings = PlatformBehaviourTests.SmtpSettings(smtp);
            var level = new ScalarTimeSeries { Name = "Level", Source = new ManualScalarDataSource() };
            var eventType = new NonStandardEventType { Name = "Overflow" };
            eventType.WorkflowSettings.DisseminationOptions.Recipients.Add("ops@example.org");
            eventType.WorkflowSettings.DisseminationOptions.Recipients.Add("duty@example.org");
            eventType.WorkflowSettings.DisseminationOptions.CloseMessage = new EventDisseminationMessageBody { Enabled = true, Subject = "Overflow closed" };
            // With the condition greater than threshold 1, the value 2 saved next is expected to
            // open an event.
            var configuration = new EventConfiguration
            {
                Name = "High level", EventType = eventType, InputTimeSeries = level, Conditions = { new ConfigurationConditionGreater { Threshold = 1 } },
            };
            ModuleHost host = await ModuleHostRun.StartOnAsync(settings, level, eventType, configuration);
            try
            {
                // The series is read back by Id from the host's store, and the sample is dated
                // five minutes before now.
                await host.ServiceProvider.GetRequiredService<ITimeSeriesOperationsService>().SaveSampleAsync(new SaveDoubleSampleQuery
                {
                    TimeSeries = host.ServiceProvider.GetRequiredService<IEntityStore>().Get<ScalarTimeSeries>(level.Id),
                    Time = DateTimeHelper.UtcNowInSeconds.AddMinutes(-5),
                    Value = 2,
                });
                var events = host.ServiceProvider.GetRequiredService<IEventManager>();
                // PollAsync asks every 100 ms, for at most 30 s, until an event appears, and
                // throws TimeoutException otherwise.
                Event detected = await ModuleHostRun.PollAsync(() => events.Get(new EventQuery()).FirstOrDefault());

                events.ChangeStatus(detected, new EventStatusChangeInfo(EventStatus.Closed));

                TimeSpan wait = TimeSpan.FromSeconds(30);
                // Two mails are expected, one per recipient. Each read is limited to 30 s, so a
                // missing mail fails the test instead of hanging it. The recipients are checked
                // with Contains, so their order doesn't matter.
                string[] mails = { await PlatformBehaviourTests.ReceiveMailAsync(smtp).WaitAsync(wait), await PlatformBehaviourTests.ReceiveMailAsync(smtp).WaitAsync(wait) };
                Assert.All(mails, m => Assert.Contains("Subject: Overflow closed", m));
                Assert.Contains(mails, m => m.Contains("To: ops@example.org"));
                Assert.Contains(mails, m => m.Contains("To: duty@example.org"));
            }
            finally
            {
                // The host is closed before the listener is stopped.
                host.Close();
                smtp.Stop();
            }
        }

        [Fact]
        public async Task HydraulicEventReadByItsIdHasItsReferenceValues()
        {
            ModuleHost host = await ModuleHostRun.StartOnAsync();
            try
            {
                var hydraulicEvents = host.ServiceProvider.GetRequiredService<IHydraulicEventManager>();
                DateTime start = DateTimeHelper.UtcNowInSeconds.AddHours(-2);
                // All Ids, including AreaId, are new Guids made by the test.
                var saved = new HydraulicEventEntity { Id = Guid.NewGuid(), StartDate = start, EndDate = start.AddHours(1), AreaId = Guid.NewGuid() };
                saved.ReferenceValues.Add(new SpecializedRepositories.HydraulicEventValue(Guid.NewGuid(), 12.5, "PeakFlow"));
                hydraulicEvents.SaveHydraulicEvent(saved);

                HydraulicEventEntity read = hydraulicEvents.GetHydraulicEvent(saved.Id);

                // Assert.Single also fails if the reference value comes back lost or duplicated.
                Assert.Equal(12.5, Assert.Single(read.ReferenceValues).ReferenceValue);
            }
            finally
            {
                host.Close();
            }
        }
    }
}
