/*
 * Registers the rain indicators for RainArea entities with an indicator manager. Build checks both
 * arguments. It then creates each indicator from an identifier field, a localized title, a
 * quantity and a lambda that forwards the entity and compute context to a
 * RainAreaIndicatorsComputation method, and registers it. Instant indicators return named totals.
 * Scalar indicators return time series and get a default aggregation period before they are
 * registered. Two pairs share a computation: RainAccumulation and RainAccumulationArea differ only
 * in identifier and default period. RainAccumulationKpi and RainfallArea reuse the
 * RainAccumulation title but compute different values.
 */
using System;

using FendaVia.Em2s;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Indicators
{
    public class RainAreaIndicators : IIndicatorFactory
    {
        /// <summary>
        /// These identifier strings are the keys the indicators are registered under, so other code
        /// can look an indicator up by the same field instead of repeating the literal.
        /// </summary>
        public static readonly string CalendarRainAccumulationKpiIndicator = "CalendarRainAccumulationKpi";

        public static readonly string RainAccumulationIndicator = "RainAccumulation";

        public static readonly string RainAccumulationKpiIndicator = "RainAccumulationKpi";

        public static readonly string RainIncrementalAccumulationIndicator = "RainIncrementalAccumulation";

        public static readonly string RainIntensityIndicator = "RainIntensity";

        public static readonly string RainAccumulationAreaIndicator = "RainAccumulationArea";

        public static readonly string RainfallAreaIndicator = "RainfallArea";

        /// <inheritdoc/>
        public void Build(IIndicatorManager indicatorManager, FendaVia.Em2s.IServiceProvider serviceProvider)
        {
            // Both arguments are checked before anything is registered, so a null argument fails
            // before any indicator is added to the manager.
            ValidationHelper.IsNotNull(indicatorManager);
            ValidationHelper.IsNotNull(serviceProvider);

            // Instant indicator yielding four labelled totals: month to date, week to date,
            // yesterday and today.
            indicatorManager.Register(
                InstantIndicator.Create<RainArea>(
                    CalendarRainAccumulationKpiIndicator,
                    LocalizableString.FromResource(() => IndicatorResources.CalendarRainAccumulationKpi),
                    StandardQuantities.Precipitation,
                    (instance, context) => RainAreaIndicatorsComputation.ComputeCalendarRainAccumulation(instance, context)
                )
            );

            // Add an indicator with the default aggregation interval
            ScalarIndicator indicator = ScalarIndicator.Create<RainArea>(
                    RainAccumulationIndicator,
                    LocalizableString.FromResource(() => IndicatorResources.RainAccumulation),
                    StandardQuantities.Precipitation,
                    (instance, context) => RainAreaIndicatorsComputation.ComputeRainAccumulation(instance, context)
                );
            // The default period must be set before Register, and before the shared indicator
            // variable is reassigned below; setting it afterwards would change the wrong
            // indicator.
            indicator.DefaultAggregationPeriod = TimeSpan.FromDays(1);
            indicatorManager.Register(
                indicator
            );

            // Rolling windows of 30 days, 7 days, 48 hours and 24 hours, all ending at the context
            // end time.
            indicatorManager.Register(
                InstantIndicator.Create<RainArea>(
                    RainAccumulationKpiIndicator,
                    LocalizableString.FromResource(() => IndicatorResources.RainAccumulation),
                    StandardQuantities.Precipitation,
                    (instance, context) => RainAreaIndicatorsComputation.ComputeRainAccumulationIndicators(instance, context)
                )
            );


            // Add an indicator with the default aggregation interval
            indicator = ScalarIndicator.Create<RainArea>(
                    RainIncrementalAccumulationIndicator,
                    LocalizableString.FromResource(() => IndicatorResources.RainIncrementalAccumulation),
                    StandardQuantities.Precipitation,
                    (instance, context) => RainAreaIndicatorsComputation.ComputeIncrementalRainAccumulation(
                        instance,
                        context)
                );
            indicator.DefaultAggregationPeriod = TimeSpan.FromDays(1);
            indicatorManager.Register(
                indicator
            );

            // Intensity is the only indicator here registered with PrecipitationIntensity; the
            // others use Precipitation.
            indicator = ScalarIndicator.Create<RainArea>(
                    RainIntensityIndicator,
                    LocalizableString.FromResource(() => IndicatorResources.RainIntensity),
                    StandardQuantities.PrecipitationIntensity,
                    (instance, context) => RainAreaIndicatorsComputation.ComputeRainIntensity(
                        instance,
                        context)
                );

            indicator.DefaultAggregationPeriod = TimeSpan.FromDays(1);
            indicatorManager.Register(
                indicator
            );

            // Same computation as RainAccumulation, under a separate identifier with a seven-day
            // default period.
            indicator = ScalarIndicator.Create<RainArea>(
                    RainAccumulationAreaIndicator,
                    LocalizableString.FromResource(() => IndicatorResources.RainAccumulation),
                    StandardQuantities.Precipitation,
                    (instance, context) => RainAreaIndicatorsComputation.ComputeRainAccumulation(instance, context)
                );
            indicator.DefaultAggregationPeriod = TimeSpan.FromDays(7);
            indicatorManager.Register(
                indicator
            );

            // One summed total produced through the instant indicator computer rather than a time
            // series.
            indicatorManager.Register(
                InstantIndicator.Create<RainArea>(
                    RainfallAreaIndicator,
                    LocalizableString.FromResource(() => IndicatorResources.RainAccumulation),
                    StandardQuantities.Precipitation,
                    (instance, context) => RainAreaIndicatorsComputation.ComputeRainfallAccumulation(instance, context)
                )
            );
        }
    }
}
