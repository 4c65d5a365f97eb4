using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Client;
using FendaVia.Influx.Events;

namespace FendaVia.Influx;

/// <summary>
/// Represents the base class to use to define global event parameters.
/// </summary>
[DataContract(Name = nameof(EventGlobalSettingsBase), Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
public abstract class EventGlobalSettingsBase : InfluxSettingItem
{
    #region [ CTor ]

    /// <summary>
    /// Initializes a new instance of the <see cref="EventGlobalSettingsBase" /> class.
    /// </summary>
    protected EventGlobalSettingsBase()
    {
        // Zero sets no minimum detection time by default.
        MinimalDetectionDuration = TimeSpan.Zero;
        // By default an open event closes automatically after one hour.
        AutoCloseDuration = TimeSpan.FromHours(1);
        // Event computation is on unless a setting turns it off.
        EnableEventComputation = true;
    }

    #endregion

    #region [ Properties ]

    /// <summary>
    /// Minimum duration during which an event will be detected so that it can be considered as valid.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(true)]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.MinimalDetectionDuration))]
    public TimeSpan MinimalDetectionDuration { get; set; }

    /// <summary>
    /// Duration after which the event will be closed automatically.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(true)]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.AutoCloseDuration))]
    public TimeSpan AutoCloseDuration { get; set; }

    /// <summary>
    /// Gets or sets a boolean indicating whether event computation should be enabled.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EnableEventComputation))]
    public bool EnableEventComputation { get; set; }

    #endregion
}
