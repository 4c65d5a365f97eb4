/*
 * Holds user-interface settings as one persisted settings entity: forecast length, time slider
 * steps, guest login, chart maxima, valve-scheme and legend display options, a simulation period
 * limit and an operating-mode color scale. Each member is serialized and configuration-persisted.
 * The constructor supplies most defaults, and the color scale is reached through a private
 * reference that OperatingModeColorScale exposes.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx;

[DataContract(Namespace = Constants.SchemaNamespace)]
[LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.GuiSettings))]
public class GuiSettings : InfluxSettingsEntity
{
    /// <summary>
    /// Defaults to true through its initializer, which runs before the constructor body.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.DisplayPositionDataOnValveScheme))]
    public bool DisplayPositionDataOnValveScheme { get; set; } = true;
    
    /// <summary>
    /// Properties not assigned here keep their type defaults: NavigationFutureMaximumOffset is
    /// TimeSpan.Zero, DisplayAsClosingPercentage and DisplayCurrentValueInLegend are false, and
    /// MaximumPeriodOfSimulation holds the enum's default value.
    /// </summary>
    public GuiSettings()
    {
        DefaultForecast = TimeSpan.FromHours(3);
        // The slider steps grow from one hour to four hours to one day, and each is marked
        // PositiveValue(false) like DefaultForecast.
        TimeSliderSmallChange = TimeSpan.FromHours(1);
        TimeSliderLargeChange = TimeSpan.FromHours(4);
        TimeSliderHugeChange = TimeSpan.FromHours(24);
        AllowGuestLogin = false;
        // All three rainfall chart maxima start at the same value, 50.
        RainfallIntensityChartMaximum = 50;
        HourlyRainfallAccumulationChartMaximum = 50;
        DailyRainfallAccumulationChartMaximum = 50;
        // Created here so that the OperatingModeColorScale accessors have a reference whose
        // Instance they can read and write in a newly constructed instance; unlike the grid
        // reference in GridEntity, it is built with no argument.
        OperatingModeColorScaleReference = new EntityReference<ColorScale>();
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.ForecastDuration))]
    [PositiveValue(false)]
    public TimeSpan DefaultForecast { get; set; }

    /// <summary>
    /// The only TimeSpan here that is marked PositiveValue(true) rather than false.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.NavigationFutureMaximumOffset))]
    [PositiveValue(true)]
    public TimeSpan NavigationFutureMaximumOffset { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.AllowGuestLogin))]
    public bool AllowGuestLogin { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.TimeSliderSmallChange))]
    [PositiveValue(false)]
    public TimeSpan TimeSliderSmallChange { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.TimeSliderLargeChange))]
    [PositiveValue(false)]
    public TimeSpan TimeSliderLargeChange { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.TimeSliderHugeChange))]
    [PositiveValue(false)]
    public TimeSpan TimeSliderHugeChange { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.RainfallIntensityChartMaximum))]
    [PositiveValue(false)]
    public double RainfallIntensityChartMaximum { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.HourlyRainfallAccumulationChartMaximum))]
    [PositiveValue(false)]
    public double HourlyRainfallAccumulationChartMaximum { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.DailyRainfallAccumulationChartMaximum))]
    [PositiveValue(false)]
    public double DailyRainfallAccumulationChartMaximum { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.DisplayAsClosingPercentage))]
    public bool DisplayAsClosingPercentage { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.MaximumPeriodOfSimulation))]
    public SimulationPeriod MaximumPeriodOfSimulation { get; set; }
    
    /// <summary>
    /// Serialized under the public property's name, OperatingModeColorScale, while the reference
    /// wrapper itself stays private.
    /// </summary>
    [DataMember(Name = nameof(OperatingModeColorScale))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.OperatingModeColorScale))]
    private EntityReference<ColorScale> OperatingModeColorScaleReference { get; set; }
    
    public ColorScale OperatingModeColorScale
    {
        get => OperatingModeColorScaleReference.Instance;
        set => OperatingModeColorScaleReference.Instance = value;
    }
    

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.DisplayCurrentValueInLegend))]
    public bool DisplayCurrentValueInLegend { get; set; }
}
