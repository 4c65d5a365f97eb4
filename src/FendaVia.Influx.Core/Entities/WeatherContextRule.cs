/*
 * Sets how one precipitation state is detected: how far before and after the computation time to
 * read samples, whether to sum them whole or through a moving window, and what share of the window
 * the samples must cover. WeatherContext keeps one rule for rain and one for heavy rain, and
 * WeatherContextPrecipitationInput.DetectThreshold applies them.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;


namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Defines the rules to apply to detect a precipitation weather state.
    /// </summary>
    [DataContract(Namespace = Consts.XmlNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.WeatherContextDetectionRule))]
    public class WeatherContextDetectionRule
    {
        /***************************************************/
        /****                  Constructors             ****/
        /***************************************************/

        public WeatherContextDetectionRule()
        {
            // The defaults give a two hour window centred on the computation time, a whole window
            // sum, and a 75% coverage requirement.
            HindcastWindow = TimeSpan.FromHours(1);
            ForecastWindow = TimeSpan.FromHours(1);
            UseMovingWindow = false;
            MovingWindowDuration = TimeSpan.FromMinutes(15);
            ValidityPercentThreshold = 75;
        }


        /***************************************************/
        /****                  Properties               ****/
        /***************************************************/
        [ConfigurationPersistable]
        [PositiveValue(true)]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.HindcastWindow))]
        public TimeSpan HindcastWindow { get; set; }

        /// <summary>
        /// Added to the computation time to give the window end. The hindcast above is subtracted
        /// to give its start.
        /// </summary>
        [ConfigurationPersistable]
        [PositiveValue(true)]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ForecastWindow))]
        public TimeSpan ForecastWindow { get; set; }

        /// <summary>
        /// When false, MovingWindowDuration is not read.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.UseMovingWindow))]
        public bool UseMovingWindow { get; set; }

        /// <summary>
        /// Used only when UseMovingWindow is true. A zero duration then makes detection throw
        /// NotSupportedException.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.MovingWindowDuration))]
        [PositiveValue(false)]
        public TimeSpan MovingWindowDuration { get; set; }

        /// <summary>
        /// The percentage of the window that the time from the first to the last sample must reach.
        /// A value of 0 turns the check off.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ValidityPercentThreshold))]
        [Range(10,100)]
        public double ValidityPercentThreshold { get; set; }
    }
}
