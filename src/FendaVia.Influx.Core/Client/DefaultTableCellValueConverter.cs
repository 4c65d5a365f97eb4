/*
 * Converts a server table cell into a client cell by copying its text. When the cell has an
 * instant value, that value is converted to the quantity's display unit and formatted. A
 * StandardQuantity id on the value takes priority over the value's own Quantity and is resolved
 * through the injected quantity service.
 */
namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s;
    using FendaVia.Influx.Execution;
    using System.Threading;
    using System.Threading.Tasks;

    public class DefaultTableCellValueConverter : TableCellValueConverter<TableCell, ClientTableCell>
    {
        private readonly IQuantityService quantityService;

        public DefaultTableCellValueConverter(IQuantityService quantityService)
        {
            this.quantityService = quantityService;
        }

        public async override Task<ClientTableCell> ConvertAsync(TableCell cell, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNull(cell, nameof(cell));

            var clientCell = new ClientTableCell
            {
                Text = cell.Text,
            };

            // A cell with only text returns here, with InstantValue left unset.
            if (cell.InstantValue == null)
            {
                return clientCell;
            }

            Quantity quantity = cell.InstantValue.Quantity;
            if (cell.InstantValue.StandardQuantity is not null)
            {
                quantity = this.quantityService.GetQuantity(cell.InstantValue.StandardQuantity.Value);
            }

            // A reading with no value still produces an instant value that carries the time, so
            // the client keeps the timestamp even without a number.
            var clientInstantValue =  ClientInstantValue.CreateEmptyWithTime(cell.InstantValue.Time);
            if (cell.InstantValue.Value is not null)
            {
                // Conversion uses whichever quantity was chosen above, so a standard quantity
                // overrides the value's own quantity here as well.
                var clientFormattedDoubleValue = quantity.ConvertAndFormatToDisplayUnit(cell.InstantValue.Value.Value);
                clientInstantValue = new ClientInstantValue(cell.InstantValue.Time, clientFormattedDoubleValue);
            }
            clientCell.InstantValue = clientInstantValue;
            return clientCell;
        }
    }
}
