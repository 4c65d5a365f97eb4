using System;
using System.Collections.Generic;

namespace FendaVia.Influx
{
    /// <summary>
    /// Interface to manage documents.
    /// </summary>
    public interface IDocumentManager
    {
        /// <summary>
        /// Creates the document.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="mimeType">Type of the MIME.</param>
        /// <param name="content">The content.</param>
        /// <returns>The identifier of the document created.</returns>
        Guid Create(Guid? objectId, string fileName, string mimeType, byte[] content);

        /// <summary>
        /// Deletes the document.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        void Delete(Guid documentId);

        /// <summary>
        /// Gets the document.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="objectId">The object identifier.</param>
        /// <returns>The document.</returns>
        Document Get(Guid documentId, Guid objectId);

        /// <summary>
        /// Gets all the documents.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        /// <returns>All the document.</returns>
        IEnumerable<DocumentInfo> GetAll(Guid objectId);
    }
}
