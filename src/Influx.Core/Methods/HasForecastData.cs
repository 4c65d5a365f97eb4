/*
 * Produces a periodic 1/0 flag showing whether the latest forecast of a scalar or spatial series
 * started recently enough. A forecast counts if its start time plus DetectionDelay is at or after
 * the compute time and its sample is not missing. The scalar series is checked first. If it gives
 * a forecast sample, its result is returned and the spatial series is not consulted. OnInitialize
 * sets the period in local time and the input windows. Validate always adds a deprecation-style
 * warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    [Obsolete("Periodic compute method deprecated")]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.HasForecastDataName))]
    public class HasForecastData : PeriodicComputeMethodBase<double>
    {
        public HasForecastData()
        {
            // Defaults to a five-minute period. DetectionDelay starts at zero, so by default only
            // forecasts starting at or after the compute time count.
            ComputePeriod = TimeSpan.FromMinutes(5);
            ScalarTimeSeriesReference = new EntityReference<ScalarTimeSeries>();
            SpatialTimeSeriesReference = new EntityReference<SpatialTimeSeries>();
        }

        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue(false)]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.ComputePeriod))]
        public TimeSpan ComputePeriod { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [PositiveValue(true)]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.DetectionDelay))]
        public TimeSpan DetectionDelay { get; set; }

        public ScalarTimeSeries ScalarTimeSeries
        {
            get { return ScalarTimeSeriesReference.Instance; }
            set { ScalarTimeSeriesReference.Instance = value; }
        }

        public SpatialTimeSeries SpatialTimeSeries
        {
            get { return SpatialTimeSeriesReference.Instance; }
            set { SpatialTimeSeriesReference.Instance = value; }
        }

        [DataMember(Name = "ScalarTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.ScalarTimeSeries))]
        EntityReference<ScalarTimeSeries> ScalarTimeSeriesReference { get; set; }

        [DataMember(Name = "SpatialTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.SpatialTimeSeries))]
        EntityReference<SpatialTimeSeries> SpatialTimeSeriesReference { get; set; }

        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);

            // Both references go to the not-null check, then a warning is added unconditionally.
            context.CheckEntityReferenceIsNotNull(this, ScalarTimeSeriesReference, SpatialTimeSeriesReference);

            context.AddWarning(TimeSeriesResourcesUI.HasForecastDataWarning.FormatCurrentCulture()); 
        }

        /// <summary>
        /// Example: at 10:00 with a forecast starting 09:50, a 15-minute DetectionDelay gives 10:05
        /// ≥ 10:00, so the value is 1. A 5-minute delay gives 09:55, so the value is 0.
        /// </summary>
        public override DataSample<double> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IPeriodicComputeContext context)
        {
            double value = 0;
            if (ScalarTimeSeries != null)
            {
                var forecastDataSample = ScalarTimeSeries.GetLastForecastDataSamples(time)
                    .FirstOrDefault();

                // Once the scalar series has a forecast sample, the result is returned here even
                // if the value is 0.
                if (forecastDataSample != null)
                {
                    if (forecastDataSample.GetForecastStartTime().Add(DetectionDelay) >= time && forecastDataSample.IsNotMissing())
                    {
                        value = 1;
                    }
                    // Validity and quality come from the forecast sample, not from the flag's
                    // outcome.
                    return InfluxDataSampleHelper.CreateRaw(time, value, forecastDataSample.IsValid, forecastDataSample.Quality);
                }
            }

            if (SpatialTimeSeries != null)
            {
                var forecastDataSample = SpatialTimeSeries.GetLastForecastDataSamples(time)
                    .FirstOrDefault();

                if (forecastDataSample != null)
                {
                    if (forecastDataSample.GetForecastStartTime().Add(DetectionDelay) >= time && forecastDataSample.IsNotMissing())
                    {
                        value = 1;
                    }
                    return InfluxDataSampleHelper.CreateRaw(time, value, forecastDataSample.IsValid, forecastDataSample.Quality);
                }
            }
            // Missing only when neither series is set or neither yields a forecast sample.
            return InfluxDataSampleHelper.CreateMissing<double>(time);
        }

        protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
        {
            // The period is aligned in local time, using the time service from the configuration's
            // service provider.
            configuration
                .SetupPeriod(ComputePeriod)
                .InLocalTime(configuration.ServiceProvider.GetService<ITimeService>());
            // An input window is set up only for series that are assigned. Each uses TakeAfter
            // with the compute period.
            if (ScalarTimeSeries != null)
            {
                configuration.SetupInputWindow(ScalarTimeSeries)
                    .TakeAfter(ComputePeriod);
            }
            if (SpatialTimeSeries != null)
            {
                configuration.SetupInputWindow(SpatialTimeSeries)
                    .TakeAfter(ComputePeriod);
            }
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);

            dependencies.RegisterInputs(ScalarTimeSeries, SpatialTimeSeries);
        }
    }
}
