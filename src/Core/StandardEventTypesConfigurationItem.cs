// ReSharper disable MemberCanBeInternal

using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Events;

namespace FendaVia.Influx;

[DataContract(Namespace = InflexHelper.InfluxNamespace)]
[LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.StandardEventTypesConfigurationItem))]
public class StandardEventTypesConfigurationItem : IContextualValidatableObject
{
    /// <summary>
    /// Every instance gets an empty, non-null reference, so reading or assigning EventType needs no
    /// null check on EventTypeReference.
    /// </summary>
    public StandardEventTypesConfigurationItem()
    {
        EventTypeReference = new EntityReference<StandardEventType>();
        // Stays InvalidData until a value is set, for example by the constructor below.
        EventTypeEnum = StandardEventTypes.InvalidData;
    }

    public StandardEventTypesConfigurationItem(StandardEventTypes eventType) : this()
    {
        EventTypeEnum = eventType;
    }

    #region properties

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventTypeEnum))]
    public StandardEventTypes
        EventTypeEnum { get; set; }

    /// <summary>
    /// Gets and sets pass through to EventTypeReference.Instance, so assigning EventType changes
    /// what is stored under the serialized name "EventType".
    /// </summary>
    public StandardEventType
        EventType
    {
        get => EventTypeReference.Instance;
        set => EventTypeReference.Instance = value;
    }

    [DataMember(Name = "EventType")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventType))]
    internal EntityReference<StandardEventType>
        EventTypeReference { get; set; }

    #endregion properties

    #region IValidatableObject Members

    /// <summary>
    /// Only the reference is checked. EventTypeEnum is not.
    /// </summary>
    public void Validate(IObjectValidationContext context)
    {
        context.CheckEntityReferenceIsNotNull(this, EventTypeReference);
    }

    #endregion IValidatableObject Members
}
