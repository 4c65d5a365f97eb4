using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities.PerformanceIndicator
{
    /// <summary>
    /// Defines a volume indicator.
    /// </summary>
    [DataContract(Name = "VolumeIndicator", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public abstract class VolumeIndicator : InfluxEntity, ILocalizableEntity
    {
        #region Constructors
        /// <summary>
        /// Each reference is created here so the forwarding properties below never meet a null
        /// reference on a new instance. DataContract deserialization does not run this constructor,
        /// so loaded instances hold whatever references the stored data provides.
        /// </summary>
        protected VolumeIndicator()
        {
            AverageVolumeTimeSeriesReference = new ScalarTimeSeriesReference(true);
            AverageDryWeatherVolumeTimeSeriesReference = new ScalarTimeSeriesReference(true);
            AverageSteadyVolumeTimeSeriesReference = new ScalarTimeSeriesReference(true);
            OverloadRainVolumeTimeSeriesReference = new ScalarTimeSeriesReference(true);
            WasteWaterVolumeTimeSeriesReference = new ScalarTimeSeriesReference(true);
            SteadyVolumeRatioTimeSeriesReference = new ScalarTimeSeriesReference(true);
            SteadyVolumeThresholdTimeSeriesReference = new ScalarTimeSeriesReference(true);
            // A new indicator gets a default validity, so there is always one to persist and
            // display.
            InstantDisplayValidity = new InstantDisplayValidity();
        }

        #endregion
        #region Public Properties

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.InstantDisplayValidity))]
        public InstantDisplayValidity InstantDisplayValidity { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Location))]
        public Location Location { get; set; }


        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.LowThreshold))]
        public double LowThreshold { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.MediumThreshold))]
        public double MediumThreshold { get; set; }

        /// <summary>	
        /// The average volume's time series (in m³ or any volume unit)
        /// </summary>
        public ScalarTimeSeries AverageVolumeTimeSeries
        {
            // This property is not serialized itself. Its backing reference is stored under this
            // name through DataMember(Name = nameof(...)), so renaming the property renames the
            // persisted member and old data no longer maps onto it.
            get => AverageVolumeTimeSeriesReference.Instance;
            // Assigning replaces the instance held by the existing reference; the reference object
            // itself is not replaced.
            set => AverageVolumeTimeSeriesReference.Instance = value;
        }

        /// <summary>	
        /// The average quantity of water of dry weather time series (in m³ or any volume unit)
        /// </summary>
        public ScalarTimeSeries AverageDryWeatherVolumeTimeSeries
        {
            // This uses the same forwarding as above: reads and writes go through the reference,
            // so a null reference makes both accessors throw.
            get => AverageDryWeatherVolumeTimeSeriesReference.Instance;
            set => AverageDryWeatherVolumeTimeSeriesReference.Instance = value;
        }

        /// <summary>	
        /// The average volume time series (in m³ or any volume unit) when there is no overload rain. It means: Average volume of wastewater + Average volume of wastewater (in dry weather) 
        /// </summary>
        public ScalarTimeSeries AverageSteadyVolumeTimeSeries
        {
            get => AverageSteadyVolumeTimeSeriesReference.Instance;
            set => AverageSteadyVolumeTimeSeriesReference.Instance = value;
        }

        /// <summary>	
        /// The overload rain volume time series (in m³ or any volume unit). 
        /// </summary>
        public ScalarTimeSeries OverloadRainVolumeTimeSeries
        {
            get => OverloadRainVolumeTimeSeriesReference.Instance;
            set => OverloadRainVolumeTimeSeriesReference.Instance = value;
        }

        /// <summary>	
        /// The wastewater volume time series (in m³ or any volume unit).
        /// </summary>
        public ScalarTimeSeries WasteWaterVolumeTimeSeries
        {
            get => WasteWaterVolumeTimeSeriesReference.Instance;
            set => WasteWaterVolumeTimeSeriesReference.Instance = value;
        }

        /// <summary>	
        /// The ratio steady volume time series (Division of 2 values: 'average wastewater volume' divided by 'average steady volume' (wastewater + dry weather)).
        /// </summary>
        public ScalarTimeSeries SteadyVolumeRatioTimeSeries
        {
            get => SteadyVolumeRatioTimeSeriesReference.Instance;
            set => SteadyVolumeRatioTimeSeriesReference.Instance = value;
        }


        /// <summary>	
        /// The steady volume threshold time series ('Steady volume' = (wastewater + dry weather)). 
        /// </summary>
        public ScalarTimeSeries SteadyVolumeThresholdTimeSeries
        {
            get => SteadyVolumeThresholdTimeSeriesReference.Instance;
            set => SteadyVolumeThresholdTimeSeriesReference.Instance = value;
        }

        #endregion
        #region Private Properties
        /// <summary>	
        /// The average volume's time series (in m³ or any volume unit)
        /// </summary>
        [DataMember(Name = nameof(AverageVolumeTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.AverageVolumeTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        private ScalarTimeSeriesReference AverageVolumeTimeSeriesReference { get; set; }

        /// <summary>	
        /// The average quantity of water of dry weather time series (in m³ or any volume unit)
        /// </summary>
        [DataMember(Name = nameof(AverageDryWeatherVolumeTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.AverageDryWeatherVolumeTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        private ScalarTimeSeriesReference AverageDryWeatherVolumeTimeSeriesReference { get; set; }

        /// <summary>	
        /// The average volume time series (in m³ or any volume unit) when there is no overload rain. It means: Average volume of wastewater + Average volume of wastewater (in dry weather) 
        /// </summary>
        [DataMember(Name = nameof(AverageSteadyVolumeTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.AverageSteadyVolumeTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        private ScalarTimeSeriesReference AverageSteadyVolumeTimeSeriesReference { get; set; }

        /// <summary>	
        /// The overload rain volume time series (in m³ or any volume unit). 
        /// </summary>
        [DataMember(Name = nameof(OverloadRainVolumeTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.OverloadRainVolumeTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        private ScalarTimeSeriesReference OverloadRainVolumeTimeSeriesReference { get; set; }

        /// <summary>	
        /// The ratio steady volume time series (Division of 2 values: 'average wastewater volume' divided by 'average steady volume' (wastewater + dry weather)).
        /// </summary>
        [DataMember(Name = nameof(SteadyVolumeRatioTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.SteadyVolumeRatioTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        private ScalarTimeSeriesReference SteadyVolumeRatioTimeSeriesReference { get; set; }

        /// <summary>	
        /// The steady volume threshold time series ('Steady volume' = (wastewater + dry weather)). 
        /// </summary>
        [DataMember(Name = nameof(SteadyVolumeThresholdTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.SteadyVolumeThresholdTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        private ScalarTimeSeriesReference SteadyVolumeThresholdTimeSeriesReference { get; set; }

        /// <summary>	
        /// The wastewater volume time series (in m³ or any volume unit).
        /// </summary>
        [DataMember(Name = nameof(WasteWaterVolumeTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.WasteWaterVolumeTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Volume)]
        private ScalarTimeSeriesReference WasteWaterVolumeTimeSeriesReference { get; set; }

        #endregion

        /// <summary>
        /// Before the entity is persisted, every reference the constructor creates gets a time
        /// series with a model data source if it has none. A reference added to this class needs a
        /// matching call here.
        /// </summary>
        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            // The base save runs first; the series below are only ensured once it returns without
            // throwing.
            base.OnSaveInfluxEntity(context);

            // Each call has its own factory, so every missing series gets its own
            // ModelScalarDataSource instance rather than a shared one.
            AverageVolumeTimeSeriesReference.CreateTimeSeriesWithSourceIfNotExists(() => new ModelScalarDataSource());
            AverageSteadyVolumeTimeSeriesReference.CreateTimeSeriesWithSourceIfNotExists(() => new ModelScalarDataSource());
            WasteWaterVolumeTimeSeriesReference.CreateTimeSeriesWithSourceIfNotExists(() => new ModelScalarDataSource());
            AverageDryWeatherVolumeTimeSeriesReference.CreateTimeSeriesWithSourceIfNotExists(() => new ModelScalarDataSource());
            OverloadRainVolumeTimeSeriesReference.CreateTimeSeriesWithSourceIfNotExists(() => new ModelScalarDataSource());

            // Threshold and ratio series are ensured the same way as the volume series, so all
            // seven outputs are covered on every save.
            SteadyVolumeThresholdTimeSeriesReference.CreateTimeSeriesWithSourceIfNotExists(() => new ModelScalarDataSource());
            SteadyVolumeRatioTimeSeriesReference.CreateTimeSeriesWithSourceIfNotExists(() => new ModelScalarDataSource());
        }
    }
}
