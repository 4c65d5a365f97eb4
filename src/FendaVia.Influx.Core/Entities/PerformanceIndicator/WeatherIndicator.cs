using System;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities.PerformanceIndicator
{

    /// <summary>	
    /// A weather indicator.
    /// </summary>

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.WeatherIndicator))]
    public class WeatherIndicator : InfluxEntity
    {
        #region Constructors

        /// <summary>
        /// Only the two computed series are built with the true flag. Raw rain is an input that
        /// OnSaveInfluxEntity never creates, so it must be assigned before Compute reads it.
        /// </summary>
        public WeatherIndicator()
        {
            // Compute dereferences the window on every call, so it needs a non-null default.
            ComputationWindow = new MovingWindow();
            DryWeatherDurationTimeSeriesReference = new ScalarTimeSeriesReference(true);
            WeatherTypeTimeSeriesReference = new ScalarTimeSeriesReference(true);
            RawRainTimeSeriesReference = new ScalarTimeSeriesReference();
        }

        #endregion
        #region Public Properties

        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries RawRainTimeSeries
        {
            get => RawRainTimeSeriesReference.Instance;
            set => RawRainTimeSeriesReference.Instance = value;
        }

        /// <summary>	
        /// Defines the computation window to construct the weather type time series (finite impulse response).
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ComputationWindow))]
        public MovingWindow ComputationWindow { get; set; }

        /// <summary>
        /// Defines the weather type time series:
        ///     1 ... dry weather, i.e. no rain over the moving window of the last <see cref="DryWeatherDurationTimeSeries"/> hours
        ///     0 ... wet weather, i.e. raining over the moving window of the last <see cref="DryWeatherDurationTimeSeries"/> hours
        /// Retained weather type is computed from rain as follows:
        /// <list type="bullet">
        /// <item>1st, candidate weather type is computed considering that the average of raw rain values over computation window is above <see cref="MovingWindow.RainThreshold"/>:
        /// <ul>
        /// <item>No rain -> 1</item>
        /// <item>Raining -> 0</item>
        /// </ul>
        /// </item>
        /// <item>2nd, candidate weather type is changed into dry weather if dry weather time series value is greater or equal to <see cref="DryWeatherDurationTimeSeries"/></item>
        /// </list>
        /// </summary>
        public ScalarTimeSeries WeatherTypeTimeSeries
        {
            get => WeatherTypeTimeSeriesReference.Instance;
            set => WeatherTypeTimeSeriesReference.Instance = value;
        }

        /// <summary>	
        /// Defines the dry weather duration time series: it computed as follow: 
        ///     a. 0 if it is rainy ($X_{rainComputed}≥X_{thresh}$)
        ///     b. T hours if it is dry ($X_{rainComputed}<X_{thresh}$), where T is the dry weather duration
        /// </summary>
        public ScalarTimeSeries DryWeatherDurationTimeSeries
        {
            get => DryWeatherDurationTimeSeriesReference.Instance;
            set => DryWeatherDurationTimeSeriesReference.Instance = value;
        }

        #endregion
        #region Private Properties
        /// <summary>	
        /// Raw rain time series
        /// </summary>
        [DataMember(Name = nameof(RawRainTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RawRainTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.PrecipitationIntensity)]
        private ScalarTimeSeriesReference RawRainTimeSeriesReference { get; set; }

        /// <summary>	
        /// Defines the weather type time series:
        ///     1 ... dry weather, i.e. no rain over the moving window of the last <see cref="DryWeatherDurationTimeSeries"/> hours
        ///     0 ... wet weather, i.e. raining over the moving window of the last <see cref="DryWeatherDurationTimeSeries"/> hours
        /// Retained weather type is computed from rain as follows:
        /// <list type="bullet">
        /// <item>1st, candidate weather type is computed considering that the average of raw rain values over computation window is above <see cref="MovingWindow.RainThreshold"/>:
        /// <ul>
        /// <item>No rain -> 1</item>
        /// <item>Raining -> 0</item>
        /// </ul>
        /// </item>
        /// <item>2nd, candidate weather type is changed into dry weather if dry weather time series value is greater or equal to <see cref="DryWeatherDurationTimeSeries"/></item>
        /// </list>
        /// </summary>
        [DataMember(Name = nameof(WeatherTypeTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.WeatherTypeTimeSeries))]
        private ScalarTimeSeriesReference WeatherTypeTimeSeriesReference { get; set; }

        /// <summary>	
        /// Defines the dry weather duration time series: it computed as follow: 
        ///     a. 0 if it is rainy ($X_{rainComputed}≥X_{thresh}$)
        ///     b. T hours if it is dry ($X_{rainComputed}<X_{thresh}$), where T is the dry weather duration
        /// </summary>
        [DataMember(Name = nameof(DryWeatherDurationTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.DryWeatherDurationTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Duration)]
        private ScalarTimeSeriesReference DryWeatherDurationTimeSeriesReference { get; set; }
        #endregion

        #region Public methods

        /// <summary> 
        /// Compute the weather type of a given time from raw rain <see cref="ScalarTimeSeries"/> and time .
        /// </summary>
        /// <param name="context"> 
        /// The execution context. 
        /// </param>
        /// <param name="time"> 
        /// Execution time. 
        /// </param>
        /// <param name="lookupPeriod"> 
        /// Lookup period: epoch of weather type time series
        /// </param>
        /// <returns>
        /// The new hindcast
        /// </returns>
        public DateTime Compute(IInfluxTaskExecutionContext context, DateTime time, TimeSpan lookupPeriod)
        {
            // These defaults describe the branch where the window is not over threshold: weather
            // type 1, duration 0, and a returned hindcast equal to time.
            double weatherType = 1;
            DateTime hindcast = time;
            _ = ComputationWindow.Hindcast;
            // load time series
            var rawRainDataSamples = RawRainTimeSeries.GetDataSamples(time - lookupPeriod, time).Where(e => e.IsValidAndNotMissing());
            // get weather Type depending on computation window
            double currentDryWeatherDurationTimeSeries = 0;
            // Only valid, non-missing raw rain samples from time minus lookupPeriod up to time
            // reach the window test; an empty set is passed on as is.
            if (ComputationWindow.IsOverThreshold(rawRainDataSamples, time))
            {
                weatherType = 0;
                // In the over-threshold branch the previous duration value is extended. The sample
                // may be older than time, and the hours since its timestamp are added. For
                // example, value 5 stored at 08:00 with time 10:00 gives 7 hours and a hindcast of
                // 03:00.
                DataSample<double> dryWeatherDurationTimeSeriesDataSample = DryWeatherDurationTimeSeries.GetDataSample(time);
                // With no usable previous sample, the duration stays 0 and the hindcast stays at
                // time.
                if (dryWeatherDurationTimeSeriesDataSample != null && dryWeatherDurationTimeSeriesDataSample.IsValidAndNotMissing())
                {
                    // TotalHours keeps fractions, so a 30-minute gap adds 0.5.
                    double durationSinceLastState = (time - dryWeatherDurationTimeSeriesDataSample.Time).TotalHours;

                    currentDryWeatherDurationTimeSeries = dryWeatherDurationTimeSeriesDataSample.Value + durationSinceLastState;
                    hindcast = time.AddHours(-currentDryWeatherDurationTimeSeries);
                }
            }
            // save new weather type time series
            WeatherTypeTimeSeries.Source.SaveDataSample(InfluxDataSampleHelper.CreateRaw(time, weatherType, true, default(DataSampleQuality)));
            // Both series are written at time on every call, whichever branch ran. The duration
            // saved here is what later calls read back through GetDataSample, so the value carries
            // over between runs; this call reads before it writes.
            DryWeatherDurationTimeSeries.Source.SaveDataSample(InfluxDataSampleHelper.CreateRaw(time, currentDryWeatherDurationTimeSeries, true, default(DataSampleQuality)));
            return hindcast;
        }

        #endregion

        /// <summary>
        /// Only the computed weather type and duration series are created with a model data source;
        /// raw rain is left for the caller to supply.
        /// </summary>
        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);

            DryWeatherDurationTimeSeriesReference.CreateTimeSeriesWithSourceIfNotExists(() => new ModelScalarDataSource());
            WeatherTypeTimeSeriesReference.CreateTimeSeriesWithSourceIfNotExists(() => new ModelScalarDataSource());
        }
    }

}
