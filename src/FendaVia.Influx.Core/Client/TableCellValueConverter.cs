/*
 * Base for typed table-cell converters. The explicit ITableCellValueConverter method casts the
 * untyped cell to TCell, which throws InvalidCastException on a mismatch, and forwards it to the
 * typed ConvertAsync that subclasses implement.
 */
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.Client
{
    public abstract class TableCellValueConverter<TCell, TClientCell> : ITableCellValueConverter where TCell : TableCell where TClientCell : ClientTableCell
    {
        async Task<ClientTableCell> ITableCellValueConverter.ConvertAsync(TableCell cell, CancellationToken cancellationToken)
        {
            return await ConvertAsync((TCell)cell, cancellationToken);
        }

        public abstract Task<TClientCell> ConvertAsync(TCell cell, CancellationToken cancellationToken = default);
    }
}
