/*
 * Holds one rain gauge series and its two thresholds, and decides whether the rain around a given
 * time reaches a threshold. DetectThreshold reads the valid samples in the rule's window around
 * the time. It answers null when there are too few samples or they cover too little of the window.
 * Otherwise it compares either the total of the samples, or the largest moving window sum, with
 * the threshold. WeatherContext calls it once with each of its two rules.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.Sql;
using FendaVia.Influx.TimeSeries;


namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = Consts.XmlNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.WeatherContextPrecipitationInput))]
    public class WeatherContextPrecipitationInput : IContextualValidatableObject
    {
        /***************************************************/
        /****            Constructors               ****/
        /***************************************************/

        public WeatherContextPrecipitationInput()
        {
            // Only the reference is created here. Validate reports an error when it points to no
            // series.
            TimeSeriesInputReference = new ScalarTimeSeriesReference();
        }


        /***************************************************/
        /****                  Properties               ****/
        /***************************************************/
        #region Calculated

        
        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries TimeSeriesInput
        {
            // Reads and writes through the reference, which is the member serialized under the
            // name TimeSeriesInput.
            get => TimeSeriesInputReference.Instance;
            set => TimeSeriesInputReference.Instance = value;
        }

        /// <summary>
        /// WeatherContext compares this against sums made with its low precipitation rule.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RainThreshold))]
        public double RainThreshold { get; set; }

        /// <summary>
        /// WeatherContext compares this against sums made with its high precipitation rule.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.HeavyRainThreshold))]
        public double HeavyRainThreshold { get; set; }

        [ConfigurationPersistable]
        [DataMember(Name = nameof(TimeSeriesInput))]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.TimeSeriesInput))]
        internal ScalarTimeSeriesReference TimeSeriesInputReference { get; set; }
        #endregion

        /***************************************************/
        /****               Public Methods               ****/
        /***************************************************/

        public void Validate(IObjectValidationContext context)
        {
            //Check that the input time series is defined
            context.CheckEntityReferenceIsNotNull(this, TimeSeriesInputReference);
        }

        /// <summary>
        /// Example: at time 12:00 with the default rule, the window runs from 11:00 to 13:00. Only
        /// valid, non-missing samples are counted. The method returns null when it cannot decide,
        /// and WeatherContext then ignores this input.
        /// </summary>
        internal bool? DetectThreshold(DateTime time, ScalarTimeSeries timeSeries, WeatherContextDetectionRule rule, double threshold)
        {
            DateTime startTime = time - rule.HindcastWindow;
            DateTime endTime = time + rule.ForecastWindow;

            List<DataSample<double>> data = timeSeries.GetBestDataSamples(startTime, endTime)
                                                      .Where(d => DataSampleHelper.IsValidAndNotMissing(d))
                                                      .ToList();

            // One sample or fewer is too little to measure coverage, so the method returns null.
            // It also returns null when the samples span too little of the window.
            if (data.Count <= 1 || IsValueDurationValid(rule, data, endTime, startTime))
            {
                return null;
            }

            if (rule.UseMovingWindow)
            {
                return MovingWindow(rule, threshold, data);
            }
            else
            {
                return BasicSum(threshold, data);
            }
        }

        /// <summary>
        /// For each sample, sums the samples from MovingWindowDuration before it up to the sample
        /// itself, both bounds included, and returns true as soon as any such sum reaches the
        /// threshold. Example: 15 minutes, samples 10:00=2, 10:10=3, 10:20=4, threshold 7: the sums
        /// are 2, 5 and then 3+4=7, so the result is true.
        /// </summary>
        private static bool? MovingWindow(WeatherContextDetectionRule rule, double threshold, List<DataSample<double>> dataSamples)
        {
            if (rule.MovingWindowDuration == TimeSpan.Zero)
            {
                throw new NotSupportedException(EntitiesResources.EmptyMovingWindow);
            }
            
            return dataSamples
                .Select(dataSample => dataSamples
                    .Where(d => d.Time >= dataSample.Time - rule.MovingWindowDuration && d.Time <= dataSample.Time)
                    .ToList())
                .Where(windowData => windowData.Count != 0)
                .Select(windowData => windowData.Sum(d => d.Value))
                .Any(sum => sum >= threshold);
        }

        /// <summary>
        /// Compares the total of all samples in the window with the threshold. For example, 2+3+4=9
        /// reaches 7. A total equal to the threshold also counts.
        /// </summary>
        private static bool? BasicSum(double threshold, List<DataSample<double>> dataSamples)
        {
            return dataSamples.Sum(d => d.Value) >= threshold;
        }

        /// <summary>
        /// Returns true when the span from the first to the last sample is below the percentage of
        /// the window. Example: a 7200 s window at 75%: a 5400 s span gives 5400·100/75 = 7200,
        /// which is not less, so false. A 3600 s span gives 4800, so true.
        /// </summary>
        private static bool IsValueDurationValid(WeatherContextDetectionRule rule, List<DataSample<double>> data, DateTime endTime, DateTime startTime)
        {
            // A zero percentage turns the coverage check off and avoids dividing by zero.
            if (rule.ValidityPercentThreshold == 0)
            {
                return false;
            }
            TimeSpan valueDuration = data[data.Count - 1].Time - data[0].Time;
            return ((valueDuration.TotalSeconds * 100) / rule.ValidityPercentThreshold) < (endTime - startTime).TotalSeconds;
        }
    }
}
