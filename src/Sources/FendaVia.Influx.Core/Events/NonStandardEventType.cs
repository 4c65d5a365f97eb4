using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Client;
using FendaVia.Influx.Events;

namespace FendaVia.Influx;

/// <summary>
/// Defines a non standard influx event type.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.NonStandardEventType))]
public class NonStandardEventType : EventType
{
    #region [ CTor ]

    /// <summary>
    /// Initializes a new instance of the <see cref="NonStandardEventType" /> class.
    /// </summary>
    public NonStandardEventType()
    {
        // The reference starts empty, so Quantity has no value until one is assigned.
        QuantityReference = new EntityReference<Quantity>();
    }

    #endregion

    #region [ Properties ]
    /// <summary>
    /// Persisted under the name "Quantity"; the public Quantity property forwards to this
    /// reference.
    /// </summary>
    [DataMember(Name = "Quantity")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.Quantity))]
    private EntityReference<Quantity> QuantityReference { get; set; }

    /// <summary>
    /// Gets or sets the quantity to use to quantify the non standard event type property.
    /// </summary>
    public Quantity Quantity
    {
        get => QuantityReference.Instance;
        set => QuantityReference.Instance = value;
    }

    #endregion

    #region [ Methods ]

    #region Public methods

    /// <inheritdoc />
    public override Quantity GetQuantificationQuantity()
    {
        // Returns whatever the reference holds, with no service lookup, unlike StandardEventType.
        return Quantity;
    }

    #endregion

    #endregion
}
