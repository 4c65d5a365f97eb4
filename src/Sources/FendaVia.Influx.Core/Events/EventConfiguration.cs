using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Events;

namespace FendaVia.Influx;

/// <summary>
/// Provides a generic implementation of an event configuration.
/// </summary>
/// <remarks>
/// The event configuration is computed from an input scalar time series and one or more <see cref="ConfigurationCondition"/> applied to that input.
/// </remarks>
[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventConfiguration))]
public class EventConfiguration : InfluxEntity, IEventConfiguration
{
    #region [ CTor ]

    /// <summary>
    /// Initializes a new instance of the <see cref="EventConfiguration" /> class.
    /// </summary>
    public EventConfiguration()
    {
        // Only instances built through this constructor start with empty collections.
        Conditions = [];
        Severities = [];
        // The reference holders are created empty so the EventType and InputTimeSeries accessors
        // can be used before anything is assigned.
        EventTypeReference = new EntityReference<EventType>();
        InputTimeSeriesReference = new ScalarTimeSeriesReference();
        // Sum exists in both the event and the occurrence mapping, so these defaults never reach
        // the throwing branch of either lookup.
        OccurenceQuantificationMethod = EventConfigurationQuantificationMethod.Sum;
        EventQuantificationMethod = EventConfigurationQuantificationMethod.Sum;
    }

    #endregion

    #region [ Properties ]

    /// <summary>
    /// Gets or sets the event category to which this configuration will refers.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventCategory))]
    public EventCategory EventCategory { get; set; }

    /// <summary>
    /// Gets or sets the event occurrence quantification method.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.OccurenceQuantificationMethod))]
    public EventConfigurationQuantificationMethod OccurenceQuantificationMethod { get; set; }

    /// <summary>
    /// Gets or sets the event quantifcation method.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventQuantificationMethod))]
    public EventConfigurationQuantificationMethod EventQuantificationMethod { get; set; }

    /// <summary>
    /// Gets or sets the collection of conditions to apply to <see cref="InputTimeSeries"/>.
    /// If the conditions are met, the event instance will be started.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.Conditions))]
    public Collection<ConfigurationCondition> Conditions { get; set; }

    /// <summary>
    /// Gets or sets the severity to use when the <see cref="Severities" /> are not satisfied by the event.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.DefaultSeverity))]
    public EventSeverity DefaultSeverity { get; set; }

    /// <summary>
    /// Gets or sets the list of severity conditions.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.Severities))]
    public Collection<EventConfigurationSeverity> Severities { get; set; }

    /// <summary>
    /// Minimum duration during which the event should be detected for it to be considered as such.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(true)]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.MinimalDetectionDuration))]
    public TimeSpan MinimalDetectionDuration { get; set; }

    /// <summary>
    /// Maximum duration of the event. The event will be automatically closed when this duration is reached.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(true)]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.AutoCloseDuration))]
    public TimeSpan AutoCloseDuration { get; set; }

    /// <summary>
    /// Persisted under the name "EventType", so the stored form matches the public property, which
    /// is only a view over this reference.
    /// </summary>
    [DataMember(Name = "EventType")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventType))]
    private EntityReference<EventType> EventTypeReference { get; set; }

    /// <inheritdoc/>
    public EventType EventType
    {
        // Reads and writes go through the reference's Instance; the reference object itself is
        // never replaced here.
        get => EventTypeReference.Instance;
        set => EventTypeReference.Instance = value;
    }

    /// <summary>
    /// Gets or sets the additional message to give when the event starts.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.StartAdditionalMessage))]
    [Required]
    public UserMessageBody StartAdditionalMessage { get; set; }

    /// <summary>
    /// Gets or sets the additional message to give when the event stops.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EndAdditionalMessage))]
    [Required]
    public UserMessageBody EndAdditionalMessage { get; set; }

    /// <summary>
    /// Persisted under the name "InputTimeSeries"; the public property of that name forwards to
    /// this reference.
    /// </summary>
    [DataMember(Name = "InputTimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.InputTimeSeries))]
    private ScalarTimeSeriesReference InputTimeSeriesReference { get; set; }

    /// <summary>
    /// Gets or sets the time series from wich events must be computed.
    /// </summary>
    [ShowTimeSeriesInHierarchy]
    public ScalarTimeSeries InputTimeSeries
    {
        // Registration reads the series through this getter for both data computation and the
        // details chart.
        get => InputTimeSeriesReference.Instance;
        set => InputTimeSeriesReference.Instance = value;
    }

    #endregion
}
