/*
 * Pairs a group name with the column headers it spans. The headers sequence is stored as given,
 * without being copied.
 */
namespace FendaVia.Influx.Client
{
    using System.Collections.Generic;

    public class ClientTableValueColumnGroup
    {
        public ClientTableValueColumnGroup(string groupName, IEnumerable<string> headers)
        {
            this.GroupName = groupName;
            this.Headers = headers;
        }

        public string GroupName { get; }

        public IEnumerable<string> Headers { get; }
    }
}
