/*
 * Holds one named row of converted client table cells, with a description that defaults to the
 * name and a highlight flag that the caller can set.
 */
namespace FendaVia.Influx.Client
{
    using System.Linq;
    using System.Collections.Generic;

    public class ClientTableRow
    {
        public ClientTableRow(string name, IEnumerable<ClientTableCell> cells)
        {
            this.Name = name;
            this.Description = name;
            // The cells are copied into a new array, so later changes to the source sequence do
            // not reach Values.
            this.Values = cells.ToArray();
        }

        public ClientTableRow(string name, string description, IEnumerable<ClientTableCell> cells)
        {
            this.Name = name;
            this.Description = description;
            this.Values = cells.ToArray();
        }

        public string Name { get; }

        public string Description { get; }

        public ClientTableCell[] Values { get; }

        public bool IsHighlighted { get; set; }
    }
}
