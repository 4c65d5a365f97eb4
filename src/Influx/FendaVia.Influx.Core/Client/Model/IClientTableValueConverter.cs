/*
 * Asynchronously converts table values into their client form.
 */
namespace FendaVia.Influx.Client;

public interface IClientTableValueConverter
{
    Task<ClientTableValues> ConvertAsync(TableValues table, CancellationToken cancellationToken = default);
}
