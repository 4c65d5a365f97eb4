using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Client;
using FendaVia.Influx.Events;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx;

/// <summary>
/// Defines a standard influx event type.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.StandardEventType))]
public class StandardEventType : EventType
{
    #region [ CTor ]

    /// <summary>
    /// Initializes a new instance of the <see cref="StandardEventType" /> class.
    /// </summary>
    public StandardEventType()
    {
    }

    #endregion

    #region [ Properties ]

    /// <summary>
    /// Gets or sets the quantity to use to quantify the standard event type property.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.Quantity))]
    public StandardQuantities? Quantity { get; set; }

    #endregion

    #region [ Methods ]

    #region Public methods

    /// <inheritdoc />
    public override Quantity GetQuantificationQuantity()
    {
        // With no standard quantity chosen, the result is null and the service is never queried.
        if (Quantity.HasValue)
        {
            // The quantity service is resolved from the service provider on every call.
            return ServiceProvider.GetService<IQuantityService>().GetQuantity(Quantity.Value);
        }
        return null;
    }

    #endregion

    #endregion
}
