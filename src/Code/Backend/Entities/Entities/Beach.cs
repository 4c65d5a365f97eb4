namespace FendaVia.Influx.Entities
{
    using FendaVia.Em2s.TimeSeries;
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;

    /// <summary>
    /// Represents a swimming zone.
    /// </summary>
    [DataContract(Name = "Beach", Namespace = "http://schemas.vendor.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Beach))]
    public class Beach : InfluxEntity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Beach"/> class.
        /// </summary>
        public Beach()
        {
            // Every public time series property reads and writes through its reference's Instance,
            // so all five references must exist before any of those properties is touched.
            IndicatorTimeSeriesReference = new ScalarTimeSeriesReference();
            MeasuredEcoliTimeSeriesReference = new ScalarTimeSeriesReference();
            ModeledEcoliTimeSeriesReference = new ScalarTimeSeriesReference();
            MeasuredFecalColiformTimeSeriesReference = new ScalarTimeSeriesReference();
            ModeledFecalColiformTimeSeriesReference = new ScalarTimeSeriesReference();
        }

        /// <summary>
        /// Gets the location.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = "Location")]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Location))]
        [Required]
        public Location Location { get; set; }

        /// <summary>
        /// Gets the Indicator time series
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = "IndicatorTimeSeries")]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.IndicatorTimeSeries))]
        private ScalarTimeSeriesReference IndicatorTimeSeriesReference
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the Indicator time series
        /// </summary>
        public ScalarTimeSeries IndicatorTimeSeries
        {
            get
            {
                // Reads through to the reference, so this throws if the reference has been
                // replaced by null.
                return IndicatorTimeSeriesReference.Instance;
            }
            set
            {
                // Stores the series inside the existing reference instead of replacing the
                // reference object.
                IndicatorTimeSeriesReference.Instance = value;
            }
        }

        /// <summary>
        /// Gets the measured E. coli time series
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = "MeasuredEcoliTimeSeries")]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.MeasuredEcoliTimeSeries))]
        private ScalarTimeSeriesReference MeasuredEcoliTimeSeriesReference
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the measured E. coli time series
        /// </summary>
        public ScalarTimeSeries MeasuredEcoliTimeSeries
        {
            get
            {
                return MeasuredEcoliTimeSeriesReference.Instance;
            }
            set
            {
                MeasuredEcoliTimeSeriesReference.Instance = value;
            }
        }

        /// <summary>
        /// Gets the modeled E. coli time series
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = "ModeledEcoliTimeSeries")]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModeledEcoliTimeSeries))]
        private ScalarTimeSeriesReference ModeledEcoliTimeSeriesReference
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the modeled E. coli time series
        /// </summary>
        public ScalarTimeSeries ModeledEcoliTimeSeries
        {
            get
            {
                return ModeledEcoliTimeSeriesReference.Instance;
            }
            set
            {
                ModeledEcoliTimeSeriesReference.Instance = value;
            }
        }

        /// <summary>
        /// Gets the measured fecal coliform time series
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = "MeasuredFecalColiformTimeSeries")]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.MeasuredFecalColiformTimeSeries))]
        private ScalarTimeSeriesReference MeasuredFecalColiformTimeSeriesReference
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the measured fecal coliform time series
        /// </summary>
        public ScalarTimeSeries MeasuredFecalColiformTimeSeries
        {
            get
            {
                return MeasuredFecalColiformTimeSeriesReference.Instance;
            }
            set
            {
                MeasuredFecalColiformTimeSeriesReference.Instance = value;
            }
        }

        /// <summary>
        /// Gets the modeled fecal coliform time series
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = "ModeledFecalColiformTimeSeries")]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ModeledFecalColiformTimeSeries))]
        private ScalarTimeSeriesReference ModeledFecalColiformTimeSeriesReference
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the modeled fecal coliform time series
        /// </summary>
        public ScalarTimeSeries ModeledFecalColiformTimeSeries
        {
            get
            {
                return ModeledFecalColiformTimeSeriesReference.Instance;
            }
            set
            {
                ModeledFecalColiformTimeSeriesReference.Instance = value;
            }
        }

        /// <summary>
        /// Only the indicator reference is checked here; the E. coli and fecal coliform references
        /// are left unchecked.
        /// </summary>
        protected override void OnValidate(IObjectValidationContext context)
        {
            // Inherited rules run first, so their results are reported together with the check
            // below.
            base.OnValidate(context);

            context.CheckEntityReferenceIsNotNull(
                this,
                new[] { IndicatorTimeSeriesReference });
        }
    }
}
