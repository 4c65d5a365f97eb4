/*
 * Groups six steady-flow metrics for a hydraulic diagnostic, each preset to an empty
 * SteadyFlowMetricValue so a new instance has no null members; SteadyFlowMetricsValidator resets
 * and clears their IsValid flags.
 */
namespace FendaVia.Influx.Entities.Models.HydraulicDiagnostic
{
    public class SteadyFlowMetrics
    {
        public SteadyFlowMetricValue RainVolume { get; set; } = new SteadyFlowMetricValue();
        public SteadyFlowMetricValue WasteWaterVolume { get; set; } = new SteadyFlowMetricValue();
        public SteadyFlowMetricValue SteadyVolume { get; set; } = new SteadyFlowMetricValue();
        public SteadyFlowMetricValue DryVolume { get; set; } = new SteadyFlowMetricValue();
        public SteadyFlowMetricValue NightFlow { get; set; } = new SteadyFlowMetricValue();
        public SteadyFlowMetricValue TotalVolume { get; set; } = new SteadyFlowMetricValue();
    }
}
