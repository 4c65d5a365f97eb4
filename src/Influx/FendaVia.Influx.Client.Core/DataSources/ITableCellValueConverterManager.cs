/*
 * Public manager that converts a table cell into a client table cell asynchronously, alongside an
 * internal converter interface with the same signature.
 */
namespace FendaVia.Influx.Client;

public interface ITableCellValueConverterManager
{
    Task<ClientTableCell> ConvertAsync(TableCell cell, CancellationToken cancellationToken = default);
}

internal interface ITableCellValueConverter
{
    protected internal Task<ClientTableCell> ConvertAsync(TableCell cell, CancellationToken cancellationToken = default);
}
