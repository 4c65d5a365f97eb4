/*
 * A table cell holds either text or an InstantValue, and the other stays null. A plain double
 * becomes a valid InstantValue stamped with the current time and no quantity.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Client
{
    public class TableCell
    {
        public TableCell(string text)
        {
            this.Text = text;
        }

        public TableCell(InstantValue value)
        {
            this.InstantValue = value;
        }

        public TableCell(double value)
        {
            this.InstantValue = new InstantValue(DateTimeHelper.UtcNowInSeconds, value);
        }

        public string Text { get; set; }

        public InstantValue InstantValue { get; set; }
    }
}
