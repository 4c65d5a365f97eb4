/*
 * An Influx entity that carries one external identifier string.
 */
namespace FendaVia.Influx
{
    public interface IExternalReference : IInfluxEntity
    {
        string ExternalId { get; }
    }
}
