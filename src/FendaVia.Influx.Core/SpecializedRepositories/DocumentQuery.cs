namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    /// Represents a query for retrieving documents from the repository.
    /// </summary>
    public class DocumentQuery
    {
        /// <summary>
        /// The id of the document.
        /// </summary>
        public Guid? DocumentId { get; set; }

        /// <summary>
        /// The id of the object to which the document corresponds.
        /// </summary>
        public Guid? ObjectId { get; set; }
    }
}
