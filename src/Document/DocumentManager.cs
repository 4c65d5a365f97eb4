namespace FendaVia.Influx
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using FendaVia.Em2s;
	using FendaVia.Influx.SpecializedRepositories;

	/// <summary>
	/// DocumentManger class
	/// </summary>
	public class DocumentManager : IDocumentManager
	{
		private readonly IDocumentRepository documentRepository;

		/// <summary>
		/// DocumentManager constructor
		/// </summary>
		/// <param name="documentRepository">The document repository.</param>
		public DocumentManager(IDocumentRepository documentRepository)
		{
			this.documentRepository = documentRepository;
		}

		/// <summary>
		/// Create a new document
		/// </summary>
		/// <param name="objectId">the owner</param>
		/// <param name="fileName">name of the document file</param>
		/// <param name="mimeType">mime type of the file</param>
		/// <param name="content">binary content</param>
		public Guid Create(Guid? objectId, string fileName, string mimeType, byte[] content)
		{
			// Arguments are checked before anything is built. mimeType is not validated and may be
			// null.
			objectId.IsValidId("objectId");
			fileName.IsNotNullOrWhiteSpace("fileName");
			content.IsNotNull("content");

			var document = new Document()
			{
				ObjectId = objectId,
				FileName = fileName,
				MimeType = mimeType,
				DocumentContent = content
			};

			// Id is left unset on the new document. The returned Guid comes from the repository.
			return this.documentRepository.SaveDocument(document);
		}

		/// <summary>
		/// Delete a document
		/// </summary>
		/// <param name="documentId">id of the document</param>
		public void Delete(Guid documentId)
		{
			documentId.IsValidId("documentId");

			this.documentRepository.DeleteDocument(documentId);
		}

		/// <summary>
		/// Get a document
		/// </summary>
		/// <param name="documentId">id of the document</param>
		/// <param name="objectId">id of the owner</param>
		public Document Get(Guid documentId, Guid objectId)
		{
			documentId.IsValidId("documentId");

			// Both filters apply, so a document that exists under a different owner yields null.
			var query = new DocumentQuery()
			{
				DocumentId = documentId,
				ObjectId = objectId,
			};

			var documents = this.documentRepository.GetDocuments(query);
			// Null when nothing matches. Throws if the repository returns more than one document
			// for the query.
			return documents.SingleOrDefault();
		}

		/// <summary>
		/// Get information on a document
		/// </summary>
		/// <param name="objectId">id of the owner</param>
		public IEnumerable<DocumentInfo> GetAll(Guid objectId)
		{
			objectId.IsValidId("objectId");

			var query = new DocumentQuery()
			{
				ObjectId = objectId
			};

			// The cast keeps the same objects without copying them. Each item is still a Document,
			// so DocumentContent stays reachable by a downcast. SelectNonNull drops null entries.
			var documentInfos = this.documentRepository.GetDocuments(query).SelectNonNull(d => d as DocumentInfo);

			return documentInfos;
		}
	}
}
