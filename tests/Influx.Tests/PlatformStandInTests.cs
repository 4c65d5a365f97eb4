/*
 * Checks jobs that depend on how the platform loads and walks the configuration: the system
 * hierarchy lists an area's sensors sorted by name, a gate with only an out-of-order series still
 * gets an availability series, and models whose inputs are incomplete are reported as validation
 * errors when the host loads them. Each test starts its own host and closes it in finally; the
 * validation test saves one file per case and deletes it afterwards.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Example;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.TimeSeries;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FendaVia.Influx.Tests
{
    /// <summary>Jobs that rest on the platform's stand-ins: sorting by node names, coded sources partly set, validation of members.</summary>
    public class PlatformStandInTests
    {
        [Fact]
        public async Task SystemHierarchyListsTheSensorsUnderTheirAreaInNameOrder()
        {
            ModuleHost host = await ModuleHostRun.StartAsync(ModuleHostRun.ShippedConfiguration);
            try
            {
                IEnumerable<HierarchyNodeView> roots = host.ServiceProvider.GetRequiredService<IHierarchyService>().GetRootNodes(StandardHierarchies.System);

                // Each root is searched for a node named "North catchment", and Single asserts
                // that exactly one root contains it.
                HierarchyNodeView area = roots.Select(r => r.FirstOrDefault(n => n.Name.ToString() == "North catchment")).Single(n => n != null);

                // The children are expected in name order, F before R.
                Assert.Equal(new[] { "Flow meter F1", "Rain gauge R1" }, area.Children.Select(c => c.Name.ToString()));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public async Task GateWithOnlyAnOutOfOrderSeriesGetsItsAvailability()
        {
            var gate = new RectangularGate { Name = "Gate G2", OutOfOrderTimeSeries = new ScalarTimeSeries { Name = "G2 out of order", Source = new ManualScalarDataSource() } };
            DateTime hour = DateTime.SpecifyKind(DateTime.UtcNow.Date.AddDays(-1).AddHours(10), DateTimeKind.Utc);
            ModuleHost host = await ModuleHostRun.StartOnAsync(gate);
            try
            {
                var loaded = host.ServiceProvider.GetRequiredService<IEntityStore>().Get<RectangularGate>(gate.Id);
                var operations = host.ServiceProvider.GetRequiredService<ITimeSeriesOperationsService>();
                // The out-of-order series is 0 at the hour and 1 an hour later.
                await operations.SaveSampleAsync(new SaveDoubleSampleQuery { TimeSeries = loaded.OutOfOrderTimeSeries, Time = hour, Value = 0 });
                await operations.SaveSampleAsync(new SaveDoubleSampleQuery { TimeSeries = loaded.OutOfOrderTimeSeries, Time = hour.AddHours(1), Value = 1 });

                DataSample<double> before = await loaded.AvailabilityTimeSeries.GetDataSampleAsync(new InstantTimeSeriesQuery(hour));
                DataSample<double> after = await loaded.AvailabilityTimeSeries.GetDataSampleAsync(new InstantTimeSeriesQuery(hour.AddHours(1)));

                // Availability is the inverse: 1 while the gate is in order and 0 once it is out
                // of order.
                Assert.Equal((1d, 0d), (before.Value, after.Value));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public async Task ModelsWithAnIncompleteInputOrAMissingSeriesAreReportedAtLoad()
        {
            var flow = new ScalarTimeSeries { Name = "Flow", Source = new ManualScalarDataSource() };
            var steadyFlow = new SteadyFlowModel { Name = "Steady flow" };
            // Every input gets the flow series and one parameter, so each one is complete before
            // the next step.
            foreach (SteadyFlowInput input in new[] { steadyFlow.RainInput, steadyFlow.FlowInput, steadyFlow.TemperatureInput })
            {
                input.InputTimeSeries.Add(flow);
                input.Parameters.Add(new SteadyFlowInputParameter());
            }
            // Removing the temperature parameters leaves exactly one incomplete input, hence one
            // expected error.
            steadyFlow.TemperatureInput.Parameters.Clear();
            var cases = new (EntityBase Model, string Error)[]
            {
                (steadyFlow, "Missing parameters"),
                (new SteadyFlowDiagnosticModel { Name = "Diagnostic", FlowTimeSeries = flow }, "Wet weather time series"),
            };
            foreach ((EntityBase model, string error) in cases)
            {
                // Each model is saved with the flow series into a fresh configuration file, which
                // a new host then loads.
                string file = await ModuleHostRun.SaveConfigurationAsync(flow, model);
                var messages = new List<string>();
                ModuleHost host = await ModuleHostRun.StartAsync(file, messages.Add);
                try
                {
                    // Exactly one validation error must be reported, and one of the messages must
                    // name the expected problem.
                    Assert.Contains(messages, m => m.Contains("1 validation errors"));
                    Assert.Contains(messages, m => m.Contains(error));
                }
                finally
                {
                    host.Close();
                    File.Delete(file);
                }
            }
        }
    }
}
