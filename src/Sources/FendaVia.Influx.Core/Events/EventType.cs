using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Client;
using FendaVia.Influx.Events;

namespace FendaVia.Influx;

/// <summary>
/// Represents an <see cref="Event" /> type.
/// </summary>
[DataContract(Name = nameof(EventType), Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventType))]
public abstract class EventType : InfluxEntity
{
    #region [ CTor ]

    /// <summary>
    /// Initializes a new instance of the <see cref="EventType" /> class.
    /// </summary>
    public EventType()
    {
        // Each type owns its settings. Constructing them also builds dissemination options with
        // two disabled message bodies and no recipients.
        WorkflowSettings = new EventWorkflowSettings();
    }

    #endregion

    #region [ Properties ]

    /// <summary>
    /// Gets or sets the workflow settings to use when this event type is detected.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventWorkflowSettings))]
    [Required]
    public EventWorkflowSettings WorkflowSettings { get; set; }

    #endregion

    #region [ Methods ]

    #region Public methods

    /// <summary>
    /// Gets the quantification quantity for this event type.
    /// </summary>
    /// <returns>The quantity.</returns>
    public abstract Quantity GetQuantificationQuantity();

    #endregion

    #endregion
}
