/*
 * Collects table cell definitions, each a column name, a row name and a set of time series, and
 * derives the table's headers and per-row series from them. Callers build it fluently with Create,
 * SetQuantity and RegisterCellDefinition, then read RowHeaders, ColumnHeaders and GetSeriesForRow.
 * Column headers and each row's cells are both ordered by column name with the default comparer.
 * This keeps a row's entries aligned with ColumnHeaders when the row defines every column exactly
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Indicator computing Context.
    /// </summary>
    public class TableIndicatorComputeContext
    {
        /// <summary>
        /// Cells are stored in registration order; duplicates are kept.
        /// </summary>
        private readonly List<TableIndicatorComputerCell> cells;

        private TableIndicatorComputeContext()
        {
            this.cells = new List<TableIndicatorComputerCell>();
        }

        public String[] RowHeaders
        {
            get
            {
                var cells = this.cells;
                if (cells == null)
                {
                    return null;
                }

                // Row names are deduplicated but not sorted.
                return cells.Select(c => c.LineName).Distinct().ToArray();
            }
        }

        public String[] ColumnHeaders
        {
            get
            {
                var cells = this.cells;
                if (cells == null)
                {
                    return null;
                }

                // Column names are sorted so that header positions match the ordering used in
                // GetSeriesForRow.
                return cells.Select(c => c.ColumnName).Distinct().OrderBy(n => n).ToArray();
            }
        }

        public StandardQuantities? Quantity
        {
            get; private set;
        }

        /// <summary>
        /// se the quantity of the value
        /// </summary>
        /// <param name="quantity"> quantity of the value of the indicator.</param>
        /// <returns>this instance (fluent design) </returns>
        public TableIndicatorComputeContext SetQuantity(StandardQuantities quantity)
        {
            this.Quantity = quantity;
            return this;
        }

        public static TableIndicatorComputeContext Create()
        {
            return new TableIndicatorComputeContext();
        }

        /// <summary>
        /// Each call adds a cell even if the same column and row pair already exists, which would
        /// give that row an extra entry.
        /// </summary>
        public TableIndicatorComputeContext RegisterCellDefinition(String columnName, String rowName, IEnumerable<ScalarTimeSeries> timeSeries)
        {
            this.cells.Add(new TableIndicatorComputerCell(columnName, rowName, timeSeries));
            return this;
        }

        public IEnumerable<IEnumerable<ScalarTimeSeries>> GetSeriesForRow(string rowHeader)
        {
            var cells = this.cells;
            if (cells == null)
            {
                return null;
            }

            // A row missing a column yields fewer entries than ColumnHeaders, so later entries
            // shift left against the headers.
            return cells.Where(c => c.LineName == rowHeader).OrderBy(c => c.ColumnName).Select(c => c.Series);
        }

        /// <summary>
        /// Private holder pairing a column name and a row name with the series for that cell.
        /// </summary>
        private class TableIndicatorComputerCell
        {
            public TableIndicatorComputerCell(String columnName, String lineName, IEnumerable<ScalarTimeSeries> series)
            {
                this.ColumnName = columnName;
                this.LineName = lineName;
                this.Series = series;
            }

            public String ColumnName { get; private set; }

            public String LineName { get; private set; }

            public IEnumerable<ScalarTimeSeries> Series { get; private set; }
        }

    }
}
