using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Client;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Events;

namespace FendaVia.Influx;

/// <summary>
/// Represents the options used to dissemunate an influx event.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventDisseminationOptions))]
public class EventDisseminationOptions
{
    #region [ CTor ]

    /// <summary>
    /// Initializes a new instance of the <see cref="EventDisseminationOptions" /> class.
    /// </summary>
    public EventDisseminationOptions()
    {
        // There are no recipients by default, so a new instance addresses nobody.
        Recipients = [];
        // Both bodies are created so the required StartMessage and CloseMessage are non-null. They
        // are separate instances, so editing one leaves the other unchanged.
        StartMessage = new EventDisseminationMessageBody();
        // Like the start message, it begins disabled through its own constructor.
        CloseMessage = new EventDisseminationMessageBody();
    }

    #endregion

    #region [ Properties ]

    /// <summary>
    /// Gets or sets the e-mail addresses to use as recipients.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.Recipients))]
    public Collection<string> Recipients { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="EventDisseminationMessageBody"/> to use to disseminate an event that starts.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.StartMessage))]
    [Required]
    public EventDisseminationMessageBody StartMessage { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="EventDisseminationMessageBody"/> to use to disseminate an event that closes.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.CloseMessage))]
    [Required]
    public EventDisseminationMessageBody CloseMessage { get; set; }

    #endregion
}
