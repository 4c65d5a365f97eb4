/*
 * Holds one optional metric value and a validity flag that starts as true.
 */
namespace FendaVia.Influx.Entities.Models.HydraulicDiagnostic
{
    public class SteadyFlowMetricValue
    {
        public double? Value { get; set; }
        public bool HasValue => this.Value.HasValue;
        public bool IsValid { get; set; } = true;
    }
}
