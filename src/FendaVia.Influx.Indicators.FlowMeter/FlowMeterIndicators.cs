using System;
using FendaVia.Em2s;

namespace FendaVia.Influx.Indicators.FlowMeter
{
    /// <summary>
    /// Defines a factory for Flow Meter indicators.
    /// </summary>
    public class FlowMeterIndicators : IIndicatorFactory
    {
        /// <summary>
        /// The indicator key for the observed volume indicator.
        /// </summary>
        public static readonly string FlowMeterObservedVolumeIndicator = "FlowMeterObservedVolume";

        /// <summary>
        /// The indicator key for the hindcast volume indicator.
        /// </summary>
        public static readonly string FlowMeterHindcastVolumeIndicator = "FlowMeterHindcastVolume";

        /// <summary>
        /// The indicator key for the forecast volume indicator.
        /// </summary>
        public static readonly string FlowMeterForecastVolumeIndicator = "FlowMeterForecastVolume";

        /// <summary>
        /// The indicator key for the observed and forecast volumes indicator.
        /// </summary>
        public static readonly string FlowMeterObservedAndForecastVolumesIndicator = "FlowMeterObservedAndForecastVolumes";

        /// <summary>
        /// The indicator key for the hindcast and forecast volumes indicator.
        /// </summary>
        public static readonly string FlowMeterHindcastAndForecastVolumesIndicator = "FlowMeterHindcastAndForecastVolumes";

        /// <summary>
        /// Builds indicators using the specified parameters.
        /// </summary>
        /// <param name="indicatorManager">The indicator registry.</param>
        /// <param name="serviceProvider">The service provider.</param>
        public void Build(IIndicatorManager indicatorManager, Em2s.IServiceProvider serviceProvider)
        {
            // These are five instant indicators, all in volume units, each delegating to
            // FlowMeterIndicatorsComputation. Unlike the catchpit indicators, no default
            // aggregation period is set here. When there is too little data, the single-part
            // indicators return an empty sequence rather than zero.
            indicatorManager.Register(
                InstantIndicator.Create(
                    FlowMeterObservedVolumeIndicator,
                    LocalizableString.FromResource(() => IndicatorResources.ObservedVolume),
                    StandardQuantities.Volume,
                    (Entities.FlowMeter instance, IIndicatorComputeContext context) =>
                    {
                        return FlowMeterIndicatorsComputation.ComputeVolume(instance, context);
                    }));

            // Hindcast integrates the model flow series instead of the measured flow series, using
            // the same two-sample minimum and continuity rules.
            indicatorManager.Register(
                InstantIndicator.Create(
                    FlowMeterHindcastVolumeIndicator,
                    LocalizableString.FromResource(() => IndicatorResources.HindcastVolume),
                    StandardQuantities.Volume,
                    (Entities.FlowMeter instance, IIndicatorComputeContext context) =>
                    {
                        return FlowMeterIndicatorsComputation.ComputeHindcastVolume(instance, context);
                    }));


            // Forecast also reads the model flow series, but takes its samples from the latest
            // stored forecast, not from the series values.
            indicatorManager.Register(
                InstantIndicator.Create(
                    FlowMeterForecastVolumeIndicator,
                    LocalizableString.FromResource(() => IndicatorResources.ForecastVolume),
                    StandardQuantities.Volume,
                    (Entities.FlowMeter instance, IIndicatorComputeContext context) =>
                    {
                        return FlowMeterIndicatorsComputation.ComputeForecastVolume(instance, context);
                    }));


            // The combined indicator runs the observed and forecast computations in turn, so it
            // repeats all of their queries. A part with no data adds zero, so this indicator
            // always yields exactly one value.
            indicatorManager.Register(
                InstantIndicator.Create(
                    FlowMeterObservedAndForecastVolumesIndicator,
                    LocalizableString.FromResource(() => IndicatorResources.ObservedAndForecastVolume),
                    StandardQuantities.Volume,
                    (Entities.FlowMeter instance, IIndicatorComputeContext context) =>
                    {
                        return FlowMeterIndicatorsComputation.ComputeObservedAndForecastVolumes(instance, context);
                    }));


            // This mirrors the observed-and-forecast sum, with hindcast in place of observed.
            indicatorManager.Register(
                InstantIndicator.Create(
                    FlowMeterHindcastAndForecastVolumesIndicator,
                    LocalizableString.FromResource(() => IndicatorResources.HindcastAndForecastVolume),
                    StandardQuantities.Volume,
                    (Entities.FlowMeter instance, IIndicatorComputeContext context) =>
                    {
                        return FlowMeterIndicatorsComputation.ComputeHindcastAndForecastVolumes(instance, context);
                    }));
        }
    }
}
