/*
 * Keeps a flow time series and derives two volume series from it: hourly volumes that integrate
 * the flow over each hour, and daily volumes that add up the hourly ones. The base constructor
 * builds both volume series, each with a coded periodic compute method and a callback that sets
 * its period and input window. Dependency registration chains flow to hourly and hourly to daily,
 * and disables a volume series whose input is null. Missing inputs are dropped before computing,
 * and the result is marked estimated when any were dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Manages flow measurements and automatically provides computed hourly and daily volumes.
    /// Upon instantiation, this entity creates a compute method <see cref="CodedPeriodicComputeMethod{T}"/>
    /// that calculates volumes based on the input flow time series.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Flow))]
    public class FlowAndVolumes : FlowAndVolumesBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FlowAndVolumes"/> class.
        /// </summary>
        public FlowAndVolumes()
        {
            // The base constructor has already run InitializeVolumes by this point, so only the
            // flow reference is left to create. The base class never creates it.
            FlowTimeSeriesReference = new ScalarTimeSeriesReference();
        }
    }

    /// <summary>
    /// Represents the base class for <see cref="FlowAndVolumes"/>.
    /// </summary>
    [DataContract(Name = nameof(FlowAndVolumesBase), Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Flow))]
    public abstract class FlowAndVolumesBase : InfluxEntity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FlowAndVolumesBase"/> class.
        /// </summary>
        public FlowAndVolumesBase()
        {
            // Every instance therefore starts with freshly built volume series. Calling
            // InitializeVolumes again replaces both references and both series.
            InitializeVolumes();
        }

        /// <summary>
        /// Initializes the daily and hourly volume time series.
        /// <para/>The volumes are calculated from the flow time series.
        /// </summary>
        public void InitializeVolumes()
        {
            // The references must exist before the series are assigned, because the series setters
            // write through the reference's Instance.
            HourlyVolumeTimeSeriesReference = new ScalarTimeSeriesReference(true);
            DailyVolumeTimeSeriesReference = new ScalarTimeSeriesReference(true);

            // Daily.
            DailyVolumeTimeSeries = new(
                new CodedPeriodicComputeMethod<double>(ComputeDailyVolume),
                InitializeDailyVolumeDependencies)
            {
                Name = EntitiesResources.DailyVolume
            };

            // Hourly.
            HourlyVolumeTimeSeries = new(
                new CodedPeriodicComputeMethod<double>(ComputeHourlyVolume),
                InitializeHourlyVolumeDependencies)
            {
                Name = EntitiesResources.HourlyVolume
            };
        }

        #region Time series

        /// <summary>
        /// Gets or sets the daily volume time series.
        /// </summary>
        public ScalarTimeSeries DailyVolumeTimeSeries
        {
            get => DailyVolumeTimeSeriesReference.Instance;
            set => DailyVolumeTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Gets or sets the hourly volume time series.
        /// </summary>
        public ScalarTimeSeries HourlyVolumeTimeSeries
        {
            get => HourlyVolumeTimeSeriesReference.Instance;
            set => HourlyVolumeTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// Gets or sets the flow time series.
        /// </summary>
        [HideTimeSeriesInHierarchy]
        public ScalarTimeSeries FlowTimeSeries { get => FlowTimeSeriesReference.Instance; set => FlowTimeSeriesReference.Instance = value; }

        [DataMember(Name = nameof(FlowTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.FlowTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Flow)]
        [RequiredEntityReference]
        internal ScalarTimeSeriesReference FlowTimeSeriesReference { get; set; }

        [DataMember(Name = nameof(HourlyVolumeTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.HourlyVolume))]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        [RequiredEntityReference]
        internal ScalarTimeSeriesReference HourlyVolumeTimeSeriesReference { get; set; }

        [DataMember(Name = nameof(DailyVolumeTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.DailyVolume))]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        [RequiredEntityReference]
        internal ScalarTimeSeriesReference DailyVolumeTimeSeriesReference { get; set; }

        #endregion

        #region Coded method logic

        /// <summary>
        /// Gives one hourly volume stamped at the start of the period, taken from the flow samples
        /// in the window set up by InitializeHourlyVolumeDependencies.
        /// </summary>
        internal DataSample<double> ComputeHourlyVolume(TimeSeriesInputsDataSamples dataSamples, DateTime time, IPeriodicComputeContext context)
        {
            // Lire les données de dans les 60 dernières minutes.
            var sourceValues = dataSamples.Get(FlowTimeSeries);
            // Missing samples are left out of the integral entirely rather than counted as zero
            // flow. Their absence shows up only in the estimated quality flag.
            var nonMissingValues = sourceValues.Where(sample => sample.IsNotMissing()).ToArray();
            // If the window holds no samples, or every sample is missing, control falls through to
            // a missing result.
            if (nonMissingValues.Any())
            {
                var endTime = time.AddHours(1);
                // Integrates with the rectangle rule from the period start to one hour later, over
                // the kept samples only.
                var integral = ScalarMathMethods.Integral(
                    time, endTime, nonMissingValues,
                    TimeSpan.Zero, IntegralOrder.Rectangle);
                // The integral can come back null, and that case also ends in a missing result.
                if (integral is not null)
                {
                    // Quality is marked estimated as soon as one sample was dropped. For example,
                    // 6 samples read with 5 kept gives an estimated result.
                    var quality = nonMissingValues.ComputeDefaultDataSampleQualityMethod()
                        .WithEstimated(sourceValues.Length != nonMissingValues.Length);

                    var validity = ComputeMethodHelper.GetMergedValidity(nonMissingValues);
                    // A negative volume is still returned, but it is flagged invalid rather than
                    // missing.
                    validity = validity && integral.Value >= 0; // Si on a une quantité de flux négative c'est une erreur.

                    return InfluxDataSampleHelper.CreateRaw(
                        time,
                        integral.Value,
                        validity,
                        quality);
                }
            }

            return InfluxDataSampleHelper.CreateMissing<double>(time);
        }

        /// <summary>
        /// Adds up the hourly volumes of one day. For example, 24 hourly values of 2.5 give 60. If
        /// 3 of them are missing, 21 values are summed to 52.5 and the result is marked estimated.
        /// </summary>
        internal DataSample<double> ComputeDailyVolume(TimeSeriesInputsDataSamples dataSamples, DateTime time, IPeriodicComputeContext context)
        {
            var sourceValues = dataSamples.Get(HourlyVolumeTimeSeries);

            var nonMissingValues = sourceValues.Where(sample => sample.IsNotMissing()).ToArray();
            if (nonMissingValues.Any())
            {
                var volume = nonMissingValues.Sum(d => d.Value);
                var quality = nonMissingValues.ComputeDefaultDataSampleQualityMethod()
                    .WithEstimated(sourceValues.Length != nonMissingValues.Length);

                var validity = ComputeMethodHelper.GetMergedValidity(nonMissingValues);
                // As with hourly volumes, a negative sum gives an invalid sample, not a missing
                // one.
                validity = validity && volume >= 0; // Si on a une volume négatif c'est une erreur.

                return InfluxDataSampleHelper.CreateRaw(
                   time,
                   volume,
                   validity,
                   quality);
            }

            return InfluxDataSampleHelper.CreateMissing<double>(time);
        }

        #endregion

        protected override void OnInitializeDependencies(
          IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies)
        {
            // The base registration runs before the volume series are registered.
            base.OnInitializeDependencies(entities, dependencies);

            // Hourly: disabled when the flow time series is not set.
            dependencies.RegisterNonNullTimeSeriesOrDisable(HourlyVolumeTimeSeries, FlowTimeSeries);

            // Daily
            dependencies.RegisterNonNullTimeSeriesOrDisable(DailyVolumeTimeSeries, HourlyVolumeTimeSeries);
        }

        protected void InitializeHourlyVolumeDependencies(IPeriodicComputeMethodConfiguration configuration)
        {
            // Hourly periods are aligned in local time through the time service.
            configuration.SetupPeriod(TimeSpan.FromHours(1))
                .InLocalTime(configuration.ServiceProvider.GetService<ITimeService>());

            // The input window starts at the period start and runs one hour forward, including the
            // beginning data sample. This is the range that ComputeHourlyVolume integrates.
            configuration.SetupInputWindow(FlowTimeSeries)
                .TakeAfter(TimeSpan.FromHours(1))
                .IncludeBeginningDataSample();
        }

        protected void InitializeDailyVolumeDependencies(IPeriodicComputeMethodConfiguration configuration)
        {
            configuration.SetupPeriod(TimeSpan.FromDays(1))
                .InLocalTime(configuration.ServiceProvider.GetService<ITimeService>());

            // The window is one second short of a day. With hourly values stamped at hour starts,
            // 00:00 through 23:00 are taken, and the next day's 00:00 value stays out of this
            // day's sum.
            configuration.SetupInputWindow(HourlyVolumeTimeSeries)
                .TakeAfter(TimeSpan.FromDays(1) - TimeSpan.FromSeconds(1))
                .IncludeBeginningDataSample();
        }
    }
}
