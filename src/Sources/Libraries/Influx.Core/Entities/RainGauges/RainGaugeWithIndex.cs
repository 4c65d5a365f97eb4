/*
 * Rain gauge whose precipitation series is computed from an index series rather than read
 * directly. The constructor installs a coded instant compute method on the precipitation series,
 * and OnInitializeDependencies registers the index series as that series' input. Each computed
 * sample is the current index value minus the previous one. The previous sample is cached in a
 * field between calls.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = NamespaceConstant.Value)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(RainGaugeWithIndex))]
    public class RainGaugeWithIndex : RainGauge
    {
        /// <summary>
        /// Last index sample used, kept between calls so consecutive times need no extra read.
        /// </summary>
        private DataSample<double> previousDataSample;
        
        public RainGaugeWithIndex()
        {
            this.PrecipitationIndexTimeSeriesReference = new ScalarTimeSeriesReference(true);
            this.PrecipitationTimeSeriesReference = new ScalarTimeSeriesReference(true)
                                                        {
                                                            Instance = new ScalarTimeSeries(new CodedInstantComputeMethod<double>(this.ComputeIndexDifference))
                                                                           {
                                                                               Name = "Precipitation"
                                                                           }
                                                        };
        }

        public ScalarTimeSeries PrecipitationIndexTimeSeries
        {
            get => this.PrecipitationIndexTimeSeriesReference.Instance;
            set => this.PrecipitationIndexTimeSeriesReference.Instance = value;
        }

        public override ScalarTimeSeries PrecipitationTimeSeries
        {
            get => this.PrecipitationTimeSeriesReference.Instance;
            set => this.PrecipitationTimeSeriesReference.Instance = value;
        }

        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PrecipitationIndexTimeSeries))]
        [ConfigurationPersistable]
        [RequiredEntityReference]
        [DataMember(Name = nameof(EntitiesResources.PrecipitationIndexTimeSeries))]
        private ScalarTimeSeriesReference PrecipitationIndexTimeSeriesReference { get; set; }
        
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PrecipitationTimeSeries))]
        [ConfigurationPersistable]
        [RequiredEntityReference]
        [DataMember(Name = nameof(EntitiesResources.PrecipitationTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Precipitation)]
        private ScalarTimeSeriesReference PrecipitationTimeSeriesReference { get; set; }
        
        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);
            // Declares the index series as the input of the computed precipitation series.
            dependencies.Register(this.PrecipitationTimeSeries, this.PrecipitationIndexTimeSeries);
        }
        
        private DataSample<double> ComputeIndexDifference(TimeSeriesInputsDataSamples datasample, DateTime time, IInstantComputeContext context)
        {
            if (datasample.HasMissingValues(time, this.PrecipitationIndexTimeSeries))
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }

            var sample = datasample.Get(this.PrecipitationIndexTimeSeries, time);

            if (sample.IsMissing)
            {
                return InfluxDataSampleHelper.CreateMissing<double>(time);
            }
            
            // The cache is reloaded when it is empty or not earlier than the current sample, as
            // when times go backward; the reload reads the index one second before the requested
            // time.
            if (this.previousDataSample == null || this.previousDataSample.Time >= sample.Time)
            {
                this.previousDataSample = this.PrecipitationIndexTimeSeries.GetDataSample(time.AddSeconds(-1));
            }

            if (this.previousDataSample != null && this.previousDataSample.IsNotMissing())
            {
                // Rounded to four decimals; e.g. index 120.5 after 118.25 gives 2.25.
                var result = Math.Round(sample.Value - this.previousDataSample.Value, 4);
                var isValid = sample.IsValid;

                // Differences above 10 or below 0 are kept but flagged invalid; e.g. the index
                // dropping from 500 to 2 gives -498.
                if (result > 10 || result < 0)
                {
                    isValid = false;
                }

                // The current sample becomes the previous one for the next call.
                this.previousDataSample = sample;
                ComputeMethodHelper.ComputeDefaultDataSampleQualityMethod(sample);
                return InfluxDataSampleHelper.CreateRaw(time, result, isValid);
            }

            // Without a usable previous sample the result is missing.
            return InfluxDataSampleHelper.CreateMissing<double>(time);
        }
    }
}
