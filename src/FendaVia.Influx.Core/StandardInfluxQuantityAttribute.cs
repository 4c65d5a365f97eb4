namespace FendaVia.Influx;

/// <summary>
/// Gives the standard quantity of an embedded time series property: on saving, an embedded series that has
/// no quantity yet gets this one (see InfluxEntity).
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public class StandardInfluxQuantityAttribute(StandardQuantities quantity) : Attribute
{
    /// <summary>
    /// Fixed at construction; AllowMultiple = false allows one quantity per property.
    /// </summary>
    public StandardQuantities Quantity { get; } = quantity;
}
