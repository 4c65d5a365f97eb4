/*
 * Builds one named table row as an ordered list of cells. Each Add method appends cells in call
 * order, so columns line up with the headers only if callers add one cell per column. A missing
 * value becomes a "-" text cell instead of being skipped, which keeps later columns in place.
 */
namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s;
    using System.Collections.Generic;

    public class TableRow
    {
        private const string EmptyItem = "-";
        private readonly List<TableCell> items = new();

        public TableRow(string name)
        {
            this.Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Returns the live list rather than a copy, so callers can change the row's cells through
        /// it.
        /// </summary>
        public List<TableCell> Values { get { return items; } }

        public void AddText(string value)
        {
            items.Add(new TableCell(value));
        }

        /// <summary>
        /// The formatted value is stored as text, so the cell has no InstantValue or quantity; a
        /// null value gives the "-" cell instead.
        /// </summary>
        public void AddValuesWithFormat(string format, double? value)
        {
            if (value.HasValue)
            {
                items.Add(new TableCell(format.FormatInvariantCulture(value)));
            }
            else
            {
                this.AddEmptyValue();
            }
        }

        public void AddEmptyValue()
        {
            items.Add(new TableCell(EmptyItem));
        }

        public void AddValue(double? value)
        {
            if (value.HasValue)
            {
                items.Add(new TableCell(value.Value));
            }
            else
            {
                this.AddEmptyValue();
            }
        }

        /// <summary>
        /// Each value adds exactly one cell. Non-null values become an InstantValue with the
        /// quantity and the current time, and nulls become "-"; for example, values (1.5, null, 2)
        /// add three cells: value, "-", value.
        /// </summary>
        public void AddValues(Quantity quantity, params double?[] values)
        {
            foreach (var item in values)
            {
                if (item != null)
                {
                    items.Add(new TableCell(new InstantValue(DateTimeHelper.UtcNowInSeconds, item, quantity)));
                }
                else
                {
                    this.AddEmptyValue();
                }
            }
        }

        /// <summary>
        /// Works like the Quantity overload, but each cell carries the StandardQuantities value
        /// instead.
        /// </summary>
        public void AddValues(StandardQuantities? quantity, params double?[] values)
        {
            foreach (var item in values)
            {
                if (item != null)
                {
                    items.Add(new TableCell(new InstantValue(DateTimeHelper.UtcNowInSeconds, item, quantity)));
                }
                else
                {
                    this.AddEmptyValue();
                }
            }
        }

        /// <summary>
        /// Cells are appended as given, with no "-" substitution.
        /// </summary>
        public void AddClientTableCells(IEnumerable<TableCell> cells)
        {
            items.AddRange(cells);
        }
    }
}
