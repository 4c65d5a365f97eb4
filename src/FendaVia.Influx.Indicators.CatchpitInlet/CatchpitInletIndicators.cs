/*
 * Registers two percent-valued scalar indicators with the indicator manager. One is bound to dry
 * catchpit inlets and measures average total height clogging. The other is bound to settling
 * catchpit inlets and measures average high sensor clogging. Each indicator hands its computation
 * to a shared computation class and gets a seven-day default aggregation period before it is
 * registered.
 */
using System;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators.CatchpitInlet
{
    /// <summary>
    /// Defines a factory for CatchpitInlet indicators.
    /// </summary>
    public class CatchpitInletIndicators : IIndicatorFactory
    {
        /// <summary>
        /// The indicator key for the DryCatchpitInletAverageTotalHeightClogging indicator.
        /// </summary>
        public static readonly string DryCatchpitInletAverageTotalHeightCloggingIndicator = "DryCatchpitInletAverageTotalHeightClogging";

        /// <summary>
        /// The indicator key for the SettlingCatchpitInletAverageHighSensorClogging indicator.
        /// </summary>
        public static readonly string SettlingCatchpitInletAverageHighSensorCloggingIndicator = "SettlingCatchpitInletAverageHighSensorClogging";

        /// <summary>
        /// Builds indicators using the specified parameters.
        /// </summary>
        /// <param name="indicatorManager">The indicator registry.</param>
        /// <param name="serviceProvider">The service provider.</param>
        public void Build(IIndicatorManager indicatorManager, Em2s.IServiceProvider serviceProvider)
        {
			// The lambda's first parameter type binds this indicator to DryCatchpitInlet entities.
			// Its key is the public static field above, so code referencing that field gets the
			// same key.
			var dryCatchpitInletAverageTotalHeightCloggingIndicator = ScalarIndicator.Create(
                DryCatchpitInletAverageTotalHeightCloggingIndicator,
                LocalizableString.FromResource(() => IndicatorResources.AverageTotalHeightClogging),
                StandardQuantities.Percent,
                    (Entities.CatchpitInlet.DryCatchpitInlet instance, IIndicatorComputeContext context) =>
                    {
                        return CatchpitInletIndicatorsComputation.ComputeAverageTotalHeightClogging(instance, context);
                    });
			// This is set on the created indicator before it is passed to Register, so the
			// registered object carries the seven-day default window for aggregating its values.
			dryCatchpitInletAverageTotalHeightCloggingIndicator.DefaultAggregationPeriod = TimeSpan.FromDays(7);
			indicatorManager.Register(dryCatchpitInletAverageTotalHeightCloggingIndicator);

            // This follows the same create, configure and register sequence as above, but is bound
            // to SettlingCatchpitInlet entities and the high sensor clogging computation.
            var settlingCatchpitInletAverageHighSensorCloggingIndicator = ScalarIndicator.Create(
                SettlingCatchpitInletAverageHighSensorCloggingIndicator,
                LocalizableString.FromResource(() => IndicatorResources.AverageHighSensorClogging),
                StandardQuantities.Percent,
                    (Entities.CatchpitInlet.SettlingCatchpitInlet instance, IIndicatorComputeContext context) =>
                    {
                        return CatchpitInletIndicatorsComputation.ComputeAverageHighSensorClogging(instance, context);
                    });
            settlingCatchpitInletAverageHighSensorCloggingIndicator.DefaultAggregationPeriod = TimeSpan.FromDays(7);
            indicatorManager.Register(settlingCatchpitInletAverageHighSensorCloggingIndicator);
        }
    }
}
