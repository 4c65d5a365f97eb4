using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Client;
using FendaVia.Influx.Events;

namespace FendaVia.Influx;

/// <summary>
/// Defines the workflow settings to use when an event is detected.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventWorkflowSettings))]
public class EventWorkflowSettings
{
    #region [ CTor ]

    /// <summary>
    /// Initializes a new instance of the <see cref="EventWorkflowSettings" /> class.
    /// </summary>
    public EventWorkflowSettings()
    {
        // Created here so the required DisseminationOptions is non-null on new instances.
        DisseminationOptions = new EventDisseminationOptions();
    }

    #endregion

    #region [ Properties ]

    /// <summary>
    /// Gets or sets the dissemination options.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventDisseminationOptions))]
    [Required]
    public EventDisseminationOptions DisseminationOptions { get; set; }

    #endregion
}
