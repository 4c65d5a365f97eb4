/*
 * Marks steady-flow metrics valid or invalid in place: every flag is first reset to true, then
 * each volume that is missing or negative is flagged invalid.
 */
namespace FendaVia.Influx.Entities.Models.HydraulicDiagnostic
{
    public class SteadyFlowMetricsValidator : ISteadyFlowMetricsValidator
    {
        public void Validate(SteadyFlowMetrics metrics)
        {
            ResetValidationFlags(metrics);

            // If waste-water volume fails, the short-circuit skips checking steady volume, and the
            // block marks steady volume, waste water and night flow invalid together. For example,
            // WasteWater -1 and Steady 10 leave all three invalid. Night flow is never checked on
            // its own.
            if (InvalidateIfLessThanZero(metrics.WasteWaterVolume) || InvalidateIfLessThanZero(metrics.SteadyVolume))
            {
                Validate(metrics.SteadyVolume, false);
                Validate(metrics.WasteWaterVolume, false);
                Validate(metrics.NightFlow, false);
            }

            InvalidateIfLessThanZero(metrics.RainVolume);
            InvalidateIfLessThanZero(metrics.DryVolume);
            InvalidateIfLessThanZero(metrics.TotalVolume);
        }

        /// <summary>
        /// Returns true when the value was flagged; zero counts as valid.
        /// </summary>
        private bool InvalidateIfLessThanZero(SteadyFlowMetricValue value)
        {
            if (!value.Value.HasValue || value.Value < 0)
            {
                value.IsValid = false;
                return true;
            }
            return false;
        }

        private void Validate(SteadyFlowMetricValue value, bool isValid)
        {
            value.IsValid = isValid;
        }

        private void ResetValidationFlags(SteadyFlowMetrics metrics)
        {
            Validate(metrics.DryVolume, true);
            Validate(metrics.NightFlow, true);
            Validate(metrics.RainVolume, true);
            Validate(metrics.SteadyVolume, true);
            Validate(metrics.TotalVolume, true);
            Validate(metrics.WasteWaterVolume, true);
        }
    }
}
