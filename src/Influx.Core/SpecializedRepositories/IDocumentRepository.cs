using System;
using System.Collections.Generic;

namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    ///     Represents a document repository service.
    /// </summary>
    public interface IDocumentRepository
    {
        /// <summary>Get documents corresponding to a given query.</summary>
        /// <param name="query">The query describing documents to find.</param>
        /// <returns>A list of all documents that matched input query.</returns>
        IEnumerable<Document> GetDocuments(DocumentQuery query);

        /// <summary>Save a new document.</summary>
        /// <param name="document">The document to save.</param>
        Guid SaveDocument(Document document);

        /// <summary>Deletes a document.</summary>
        /// <param name="documentIdentifier">The identifier of the document to delete.</param>
        void DeleteDocument(Guid documentIdentifier);
    }
}
