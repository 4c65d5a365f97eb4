/*
 * Carries a converted table for the client: its column headers, optional header groups and rows.
 * The two-argument constructor leaves HeaderGroups null, so consumers must handle a table without
 * groups. All three sequences are stored as given, not copied.
 */
namespace FendaVia.Influx.Client
{
    using System.Collections.Generic;

    public class ClientTableValues
    {
        public ClientTableValues(IEnumerable<string> headers, IEnumerable<ClientTableRow> rows)
        {
            this.Headers = headers;
            this.Rows = rows;
        }

        public ClientTableValues(
            IEnumerable<string> headers,
            IEnumerable<ClientTableValueColumnGroup> headerGroups,
            IEnumerable<ClientTableRow> rows)
        {
            this.Headers = headers;
            this.HeaderGroups = headerGroups;
            this.Rows = rows;
        }

        public IEnumerable<string> Headers { get; private set; }

        public IEnumerable<ClientTableValueColumnGroup> HeaderGroups { get; private set; }

        public IEnumerable<ClientTableRow> Rows { get; private set; }
    }
}
