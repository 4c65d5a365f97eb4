/*
 * Computes flow meter volumes by integrating flow samples over time, for observed flow, model
 * (hindcast) flow and the most recent model forecast. Each single-series method fetches samples
 * for the context interval at the snapshot time and needs at least two of them. It then resolves
 * the instance's continuity settings and passes everything to GetValueFromSamples. That method
 * either integrates the whole set or splits it at time gaps and sums the per-segment integrals.
 * The combined methods run two single-series methods in turn and add their first values, counting
 * an absent value as zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Indicators.FlowMeter;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Indicators.FlowMeter
{
    public static class FlowMeterIndicatorsComputation
    {
       
        public static async Task<IEnumerable<DoubleNamedValue>> ComputeVolume(Entities.FlowMeter instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance, null);
            ValidationHelper.IsNotNull(context, null);

            // The null-conditional makes a missing Flow and a missing flow series both return an
            // empty result rather than a zero volume.
            if (instance.Flow?.FlowTimeSeries == null)
            {
                return Array.Empty<DoubleNamedValue>();
            }
            var timeSeriesManager = context.ServiceProvider.GetService<ITimeSeriesManager>();

            var observedSamples = await instance.Flow.FlowTimeSeries.GetValidDataSamplesAsync(context.StartTime, context.EndTime, false, TimeSeriesExtensionQueryFlags.Empty, context.SnapshotTime);

            // Two samples are the minimum, because a single sample spans no time to integrate
            // over.
            if (observedSamples != null && observedSamples.Count() > 1)
            {
                // The settings are resolved per instance through the default hierarchy. Whether
                // gaps are split out depends on the resolved ActivateContinuityThreshold flag.
                var continuitySettings = context.ServiceProvider.GetService<IInfluxSettingsService>().GetSettingUsingDefaultHierarchy<ContinuityThresholdsSettings>(instance);
                return GetValueFromSamples(observedSamples, "Observed volume", continuitySettings);
            }

            return Array.Empty<DoubleNamedValue>();
        }

        public static async Task<IEnumerable<DoubleNamedValue>> ComputeHindcastVolume(Entities.FlowMeter instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance, null);
            ValidationHelper.IsNotNull(context, null);

            // Hindcast reads the model flow series instead of observed flow. Apart from that it
            // follows the same path and the same two-sample minimum as ComputeVolume.
            if (instance.ModelFlowTimeSeries == null)
            {
                return Array.Empty<DoubleNamedValue>();
            }

            var samples = await instance.ModelFlowTimeSeries.GetValidDataSamplesAsync(
                context.StartTime,
                context.EndTime,
                false,
                TimeSeriesExtensionQueryFlags.Empty,
                context.SnapshotTime
            );

            if (samples != null && samples.Count() > 1)
            {
                var continuitySettings = context.ServiceProvider
                    .GetService<IInfluxSettingsService>()
                    .GetSettingUsingDefaultHierarchy<ContinuityThresholdsSettings>(instance);

                return GetValueFromSamples(samples, "Hindcast volume", continuitySettings);
            }

            return Array.Empty<DoubleNamedValue>();
        }

        public static async Task<IEnumerable<DoubleNamedValue>> ComputeForecastVolume(Entities.FlowMeter instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance, null);
            ValidationHelper.IsNotNull(context, null);

            if (instance.ModelFlowTimeSeries == null)
            {
                return Array.Empty<DoubleNamedValue>();
            }

            // Step 1: Fetch model samples over the requested interval
            var pastSamples = await instance.ModelFlowTimeSeries.GetDataSamplesAsync(
                new IntervalTimeSeriesQuery(context.StartTime, context.EndTime)
                {
                    SnapshotTime = context.SnapshotTime
                }
            );

            // Without model samples there is no upper time boundary for the forecast lookup, so
            // nothing is returned.
            if (!pastSamples.Any())
            {
                return Array.Empty<DoubleNamedValue>();
            }

            // Determine the max time from past samples (this is the boundary for valid forecasting)
            var maxPastTime = pastSamples.Max(ds => ds.Time);

            // Step 2: Fetch forecasts up to the max past time
            var availableForecasts = await instance.ModelFlowTimeSeries.GetForecastsAsync(
                new ForecastIntervalQuery(context.StartTime, maxPastTime)
            );

            // Forecasts were queried only up to the latest model sample time, so any forecast
            // issued after it is ignored.
            if (availableForecasts.Any())
            {
                // Only the latest forecast is used. For example, with forecasts issued at 06:00
                // and 12:00, the 12:00 forecast supplies the samples.
                var lastForecastTime = availableForecasts.Max(f => f.Time);

                // Use the configured forecast buffer
                var guiSettings = context.EntityStore.GetSingleton<GuiSettings>();
                // The buffer stretches the forecast sample window past the context end. For
                // example, an end of 18:00 with a six-hour default reads forecast samples up to
                // 00:00 the next day.
                var bufferDuration = guiSettings.DefaultForecast;

                // Step 3: Fetch the last forecast's samples up to the end time plus the buffer
                var forecastDataSamples = (await instance.ModelFlowTimeSeries.GetForecastDataSamplesAsync(
                    new TimeSeriesForecastDataIntervalQuery(
                        lastForecastTime,
                        new IntervalTimeSeriesQuery(context.StartTime, context.EndTime + bufferDuration)
                        {
                            SnapshotTime = context.SnapshotTime
                        })
                )).DataSamples;

                // The forecast samples come from a plain query, so invalid and missing samples are
                // filtered out here. If DataSamples is null, the chain yields null.
                var validForecastDataSamples = forecastDataSamples
                    ?.Where(s => s.IsValidAndNotMissing())
                    ?.ToReadOnlyCollection();

                // A null collection makes this comparison false, so both a null result and fewer
                // than two valid samples fall through to the empty return.
                if (validForecastDataSamples?.Count > 1)
                {
                    var continuitySettings = context.ServiceProvider
                        .GetService<IInfluxSettingsService>()
                        .GetSettingUsingDefaultHierarchy<ContinuityThresholdsSettings>(instance);

                    return GetValueFromSamples(validForecastDataSamples, "Forecast volume", continuitySettings);
                }
            }       
            return Array.Empty<DoubleNamedValue>();
        }

        public static async Task<IEnumerable<DoubleNamedValue>> ComputeObservedAndForecastVolumes(Entities.FlowMeter instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance, null);
            ValidationHelper.IsNotNull(context, null);

            // GetFirstValueFromValues never returns null, so volume stays non-null from its zero
            // start through both additions.
            double? volume = 0;
        
            
            // Observed volume is computed first, then forecast volume. For example, observed 120
            // and no forecast sum to 120. A single named value is returned even when both parts
            // are empty, in which case it is 0.
            var results = await ComputeVolume(instance, context);
            volume += GetFirstValueFromValues(results);

            results = await ComputeForecastVolume(instance, context); 
            volume += GetFirstValueFromValues(results);


            return new[]
            {
                new DoubleNamedValue("Observed and forecast volumes", volume, StandardQuantities.Volume)
            };

        }

        public static async Task<IEnumerable<DoubleNamedValue>> ComputeHindcastAndForecastVolumes(Entities.FlowMeter instance, IIndicatorComputeContext context)
        {
            ValidationHelper.IsNotNull(instance, null);
            ValidationHelper.IsNotNull(context, null);
                 
            double? volume = 0;


            // This follows the same pattern as the observed-and-forecast sum, but the first part
            // comes from the model hindcast series.
            var results = await ComputeHindcastVolume(instance, context);
            volume += GetFirstValueFromValues(results);

            results = await ComputeForecastVolume(instance, context);
            volume += GetFirstValueFromValues(results);


            return new[]
            {
                new DoubleNamedValue("Hindcast and forecast volumes", volume, StandardQuantities.Volume)
            };
        }

        internal static DoubleNamedValue[] GetValueFromSamples(
            IReadOnlyList<DataSample<double>> samples, 
            string valueName, 
            ContinuityThresholdsSettings? continuitySettings)
        {
            // Only an explicit true enables splitting; null settings or a null flag integrate the
            // whole set as one span.
            if (continuitySettings?.ActivateContinuityThreshold == true)
            {
                var results = GetValueFromSamplesWithContinuityThreshold(samples, continuitySettings.ContinuityThresholdDuration);
                return FormatVolumeValue(results, valueName);
            }
            else
            {
                return FormatVolumeValue(CalculateIntegralVolume(samples), valueName);
            }
        }

        /// <summary>
        /// Calculated the volume by performing an intregral calculation of the data samples using the <see cref="IntegralDataSamplesCalculator"/>. 
        /// </summary>
        /// <param name="samples">The samples to calculate.</param>
        /// <returns>The integral volume.</returns>
        private static double? CalculateIntegralVolume(IReadOnlyList<DataSample<double>> samples)
        {
            if (!samples.Any())
            {
                return 0;
            }
            // The integration bounds are the earliest and latest sample times, so the result
            // covers only the sampled span, not the full query interval.
            var integralCalculator = new IntegralDataSamplesCalculator(samples.Min(s => s.Time), samples.Max(s => s.Time));

            return integralCalculator.Calculate(samples);
        }
        
        private static DoubleNamedValue[] FormatVolumeValue(double? result, string valueName)
        {
            return new[]
            {
                new DoubleNamedValue(valueName, result, StandardQuantities.Volume)
            };
        }

        private static double? GetValueFromSamplesWithContinuityThreshold(IReadOnlyList<DataSample<double>> samples, TimeSpan continuityThreshold)
        {
            // Gaps between segments are not integrated. For example, with samples at 0, 5, 10, 40
            // and 45 minutes and a 15-minute threshold, the segments are 0 to 10 and 40 to 45, and
            // the 10 to 40 gap adds nothing.
            IReadOnlyList<IReadOnlyList<DataSample<double>>> splitSamples = SplitDataSamplesWithContinuityThreshold(samples, continuityThreshold);

            double volume = 0;

            foreach (var splitSample in splitSamples)
            {
                volume += CalculateIntegralVolume(splitSample).Value;
            }

            return volume;
        }

        private static IReadOnlyList<IReadOnlyList<DataSample<double>>> SplitDataSamplesWithContinuityThreshold(IReadOnlyList<DataSample<double>> samples, TimeSpan continuityThreshold)
        {
            var result = new List<List<DataSample<double>>>();

            if (!samples.Any())
            {
                return result;
            }

            // The samples are sorted by time and the earliest one seeds the first batch, so
            // non-empty input always yields at least one segment.
            var batchSamples = new List<DataSample<double>>() { samples.OrderBy(s => s.Time).First()};

            foreach (var sample in samples.OrderBy(s => s.Time).Skip(1))
            {
                // Each gap is measured from the previous sample in the current batch. The
                // comparison is strict, so a gap exactly equal to the threshold starts a new
                // segment.
                if (sample.Time - batchSamples.Last().Time < continuityThreshold)
                {
                    batchSamples.Add(sample);
                }
                else
                {
                    result.Add(batchSamples);
                    batchSamples = new List<DataSample<double>> { sample };
                }
            }

            // The last batch is added after the loop, because the loop only closes a batch when a
            // later gap ends it.
            result.Add(batchSamples);

            return result;
        }

        private static double GetFirstValueFromValues(IEnumerable<DoubleNamedValue> values)
        {
            // Only the first element is read. An empty sequence, a null first element or a null
            // value all yield 0.
            if(values.Any() && values.FirstOrDefault() is var doubleNamedValue && doubleNamedValue is not null && doubleNamedValue.Value.HasValue)
            {
                return doubleNamedValue.Value.Value;
            }
            return 0;
        }
    }
    
}
