using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Client;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Events;

namespace FendaVia.Influx;

/// <summary>
/// Represents the configuration of a severity level depending on the parent <see cref="EventConfiguration" /> event severity.
/// </summary>
[DataContract(Name = nameof(EventConfigurationSeverity), Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventConfigurationSeverity))]
public class EventConfigurationSeverity
{
    #region [ CTor ]

    /// <summary>
    /// Initializes a new instance of the <see cref="EventConfigurationSeverity" /> class.
    /// </summary>
    public EventConfigurationSeverity()
    {
    }

    #endregion

    #region [ Properties ]

    /// <summary>
    /// Gets or sets the severity derived from this configuration item.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.Severity))]
    public EventSeverity Severity { get; set; }

    /// <summary>
    /// Gets or sets the condition(s) to verify on the parent <see cref="EventConfiguration" /> event severity to derive the
    /// <see cref="EventSeverity" /> from this configuration.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.Condition))]
    public ConfigurationCondition Condition { get; set; }

    #endregion
}
