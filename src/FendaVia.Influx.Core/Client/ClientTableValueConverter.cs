/*
 * Turns a server-side TableValues into ClientTableValues by passing every cell through the
 * injected cell converter manager. Rows are converted concurrently, and so are the cells within
 * each row, using Task.WhenAll. Headers pass through unchanged, and the finished rows are sorted
 * by name.
 */
namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class ClientTableValueConverter : IClientTableValueConverter
    {
        private readonly ITableCellValueConverterManager cellConverterManager;

        public ClientTableValueConverter(ITableCellValueConverterManager cellConverterManager)
        {
            this.cellConverterManager = cellConverterManager;
        }

        public async Task<ClientTableValues> ConvertAsync(TableValues table, CancellationToken cancellationToken = default(CancellationToken))
        {
            var headers = table.Headers;
            var rows = await this.ConvertRowsAsync(table.Rows, cancellationToken);

            return new ClientTableValues(headers, rows);
        }

        private async Task<IEnumerable<ClientTableRow>> ConvertRowsAsync(IEnumerable<TableRow> rows, CancellationToken cancellationToken = default(CancellationToken))
        {
            // All row conversions start at once. If any row fails, the awaited WhenAll fails and
            // the whole table conversion fails with it.
            var converted = await Task.WhenAll(
                rows.Select(async r =>
                {
                    var name = r.Name;
                    var cells = await this.ConvertCellsAsync(r.Values, cancellationToken);
                    return new ClientTableRow(name, cells);
                }));

            // Rows come out ordered by Name with the default string comparer, not in their source
            // order.
            return converted.OrderBy(r => r.Name);
        }

        private async Task<IEnumerable<ClientTableCell>> ConvertCellsAsync(IEnumerable<TableCell> cells, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Cell order matches the input, because WhenAll returns its results in the order the
            // tasks were given.
            return await Task.WhenAll(
                cells.Select(cell => this.cellConverterManager.ConvertAsync(cell, cancellationToken)));
        }
    }
}
