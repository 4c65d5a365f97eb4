/*
 * Carries a settable display format string for a quantity.
 */
namespace FendaVia.Influx
{
    public interface IQuantity
    {
        string DisplayFormat { get; set; }
    }
}
