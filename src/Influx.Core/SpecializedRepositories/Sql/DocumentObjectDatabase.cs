/*
 * Plain record pairing an ObjectId GUID with a DocumentId GUID.
 */
using System;

namespace FendaVia.Influx.SpecializedRepositories.Sql
{
    public class DocumentObjectDatabase
    {
        public Guid ObjectId { get; set; }

        public Guid DocumentId { get; set; }
    }
}
