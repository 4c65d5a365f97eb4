/*
 * Configures a user-defined event: the EventType it points to, the quantity it measures, how
 * occurrences and events are aggregated, and two durations limited by PositiveValue. The event
 * type is persisted as a reference under the data member name "EventType". OnValidate runs three
 * mnemonic checks before base validation: the mnemonic must be present, must not equal a standard
 * event type name, and must be unique among the UserEventConfiguration entities in the store. Each
 * check adds an error instead of throwing, so several errors can be reported for one entity.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Events;

namespace FendaVia.Influx;

[DataContract(Namespace = InflexHelper.InfluxNamespace)]
[LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.UserEventConfiguration))]
public class UserEventConfiguration : InfluxEntity, IEventConfiguration
{
    /// <summary>
    /// Both aggregation methods default to Sum. Quantity and the two durations keep their type
    /// defaults, zero for the TimeSpans.
    /// </summary>
    public UserEventConfiguration()
    {
        EventTypeReference = new EntityReference<EventType>();
        OccurenceQuantificationMethod = EventConfigurationQuantificationMethod.Sum;
        EventQuantificationMethod = EventConfigurationQuantificationMethod.Sum;
    }

    #region properties

    /// <summary>
    /// The explicit Name fixes the serialized member name as "Quantity".
    /// </summary>
    [DataMember(Name = nameof(Quantity))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.Quantity))]
    public StandardQuantities
        Quantity { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.OccurenceQuantificationMethod))]
    public EventConfigurationQuantificationMethod OccurenceQuantificationMethod { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventQuantificationMethod))]
    public EventConfigurationQuantificationMethod EventQuantificationMethod { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(true)]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.MinimalDetectionDuration))]
    public TimeSpan MinimalDetectionDuration { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(true)]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.AutoCloseDuration))]
    public TimeSpan AutoCloseDuration { get; set; }

    /// <summary>
    /// This is not a data member and can only be set inside the assembly, so it is not persisted
    /// with the configuration.
    /// </summary>
    public EventCategory EventCategory { get; internal set; }

    public EventType EventType
    {
        get => EventTypeReference.Instance;
        set => EventTypeReference.Instance = value;
    }

    /// <summary>
    /// Private but still serialized. EventType above exposes its Instance.
    /// </summary>
    [DataMember(Name = "EventType")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventType))]
    EntityReference<EventType>
        EventTypeReference { get; set; }

    #endregion properties

    #region InfluxEntity Members

    protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
    {
        // None of the checks returns early, and base.OnValidate always runs after them.
        CheckIsNullOrEmptyMnemonic(context);
        CheckIsReservedMnemonic(context);
        CheckIsAlreadyExistingMnemonic(context);

        base.OnValidate(context);
    }

    private void CheckIsAlreadyExistingMnemonic(IConfigurationVersionObjectValidationContext context)
    {
        var userEventsX = context.EntityStore.OfType<UserEventConfiguration>();

        // The count is compared with one, not zero, so this entity's own entry in the store is
        // tolerated. If two configurations share a mnemonic the count is 2, and each of them
        // reports the error when it is validated.
        if (userEventsX.Count(q => q.Mnemonic == Mnemonic) > 1)
        {
            context.AddError(new PropertyObjectValidationError(ObjectValidationErrorType.ObjectModelError,
                    StringHelper.FormatCurrentCulture(
                        EventsResourcesUI.MnemonicAlreadyUsed,
                        Mnemonic),
                    EventsResourcesUI.UserEventConfigurationValidator
                )
            );
        }
    }

    private void CheckIsReservedMnemonic(IConfigurationVersionObjectValidationContext context)
    {
        // The comparison is case-sensitive against every StandardEventTypes name, InvalidData
        // included. A mnemonic that differs only in case passes, and a null mnemonic never
        // matches.
        if (Enum.GetValues(typeof(StandardEventTypes)).Cast<StandardEventTypes>().Select(x => x.ToString()).ToList()
            .Contains(Mnemonic))
        {
            context.AddError(new PropertyObjectValidationError(ObjectValidationErrorType.ObjectModelError,
                    StringHelper.FormatCurrentCulture(
                        EventsResourcesUI.SystemReservedMnemonic,
                        Mnemonic),
                    EventsResourcesUI.UserEventConfigurationValidator
                )
            );
        }
    }

    private void CheckIsNullOrEmptyMnemonic(IConfigurationVersionObjectValidationContext context)
    {
        if (string.IsNullOrEmpty(Mnemonic))
        {
            // The message is formatted with Name, because the empty Mnemonic would not identify
            // the entity.
            context.AddError(new PropertyObjectValidationError(ObjectValidationErrorType.ObjectModelError,
                    StringHelper.FormatCurrentCulture(
                        EventsResourcesUI.RequiredMnemonic,
                        Name),
                    EventsResourcesUI.UserEventConfigurationValidator
                )
            );
        }
    }

    #endregion InfluxEntity Members
}
