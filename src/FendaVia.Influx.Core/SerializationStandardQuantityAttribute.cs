/*
 * Lets a property be tagged with a StandardQuantities value, exposed through Quantity.
 */
namespace FendaVia.Influx;

[AttributeUsage(AttributeTargets.Property)]
public class SerializationStandardQuantityAttribute(StandardQuantities quantity) : Attribute
{
    public StandardQuantities Quantity { get; } = quantity;
}
