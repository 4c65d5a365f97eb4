/*
 * Pairs column headers with rows for a table. Both sequences are kept as the references passed in,
 * and nothing checks that each row has one cell per header.
 */
namespace FendaVia.Influx.Client
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    public class TableValues
    {
        public TableValues(IEnumerable<string> headers, IEnumerable<TableRow> rows)
        {
            this.Headers = headers;
            this.Rows = rows;
        }

        [DataMember]
        public IEnumerable<string> Headers { get; private set; }

        [DataMember]
        public IEnumerable<TableRow> Rows { get; private set; }
    }
}
