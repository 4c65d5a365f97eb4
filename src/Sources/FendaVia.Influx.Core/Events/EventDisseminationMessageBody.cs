using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Client;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Events;

namespace FendaVia.Influx;

/// <summary>
/// Represents the configuration bundle to use to dissemunate an event.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventDisseminationMessageBody))]
public class EventDisseminationMessageBody
{
    #region [ CTor ]

    /// <summary>
    /// Initializes a new instance of the <see cref="EventDisseminationMessageBody" /> class.
    /// </summary>
    public EventDisseminationMessageBody()
    {
        // A new channel starts disabled, with its content locked for users.
        Enabled = false;
        // Stays false until configured, so the configured subject and body are what gets sent.
        UserCanChangeMessageContent = false;
    }

    #endregion

    #region [ Properties ]

    /// <summary>
    /// Gets or sets a boolean indicating whether this dissemination channel is enabled.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.Enabled))]
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets a boolean indicating whether the user can change the mail message content.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.UserCanChangeMessageContent))]
    public bool UserCanChangeMessageContent { get; set; }

    /// <summary>
    /// Gets or sets the mail message subject used for this dissemination channel.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.Subject))]
    public string Subject { get; set; }

    /// <summary>
    /// Gets or sets the mail message body used for this dissemination channel.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.Body))]
    public string Body { get; set; }

    #endregion

    #region [ Methods ]

    #region Public methods

    /// <summary>
    /// Gets the mail message.
    /// </summary>
    /// <param name="event">The event.</param>
    /// <returns>The mail message.</returns>
    public EventMailMessage GetMessage(Event @event)
    {
        // Subject and Body pass through as stored. Null values stay null in the resulting message.
        return new EventMailMessage
        {
            Subject = Subject,
            Body = Body
        };
    }

    #endregion

    #endregion
}
