/*
 * Stores and reads documents through a data context that has a Document table and a DocumentObject
 * link table, always scoped to one fixed site identifier. Each public method opens its own context
 * from CreateDataContext and disposes it before returning, so no context is shared between calls.
 * SaveDocument upserts the document row, then UpdateDocumentObject stages the matching change to
 * the document's single object link, and one SaveChanges commits both. The static registration
 * changes the context type for every instance at once.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Influx.SpecializedRepositories.Sql;

#endregion

namespace FendaVia.Influx.SpecializedRepositories;

/// <summary>
/// Document implementation of repository using SQL data context.
/// </summary>
public class DocumentRepository : IDocumentRepository
{
  #region IDocumentRepository Members

  /// <summary>
  /// Retrieve a list of document filtered by the document description dto.
  /// </summary>
  /// <param name="query">The query.</param>
  /// <returns></returns>
  /// <remarks>
  /// Outer join
  /// </remarks>
  public IEnumerable<Document> GetDocuments(DocumentQuery query)
  {
    using (ISpecializedRepositoriesDataContext repository = this.CreateDataContext())
    {
      // Left outer join: a document with no linked object still yields one row with a null
      // documentObject, and a document with several links yields one row per link.
      var g = from document in repository.Document
              join docObjects in repository.DocumentObject
                on document.Id equals docObjects.DocumentId into docObjectsGroup
              from documentObject in docObjectsGroup.DefaultIfEmpty()
              select new { document, documentObject };

      // Only rows of the fixed site (SiteApplicationId, 1) are returned.
      var documents = g.Where(d => d.document.SiteId == SiteApplicationId);
      if (query.DocumentId != null)
      {
        documents = documents.Where(d => d.document.Id == query.DocumentId);
      }

      if (query.ObjectId != null)
      {
        // Filtering on the joined object keeps only documents linked to that object, so the
        // unlinked rows from the outer join drop out whenever ObjectId is set.
        documents = documents.Where(d => d.documentObject.ObjectId == query.ObjectId);
      }

      // Projects each row into a Document, turning a missing link into a null ObjectId.
      IQueryable<Document> q = documents.Select(
        d => new Document
             {
               Id = d.document.Id,
               ObjectId = d.documentObject == null ? null : (Guid?)d.documentObject.ObjectId,
               FileName = d.document.Name,
               Description = d.document.Description,
               MimeType = d.document.DocumentType,
               DocumentContent = d.document.DocumentContent
             });

      // ToArray runs the query now, while the context is still open; a deferred sequence would
      // only be read after the context is disposed.
      return q.ToArray();
    }
  }

  /// <summary>
  /// Save a document to the storage.
  /// </summary>
  /// <param name="document">The document.</param>
  public Guid SaveDocument(Document document)
  {
    using (ISpecializedRepositoriesDataContext repository = this.CreateDataContext())
    {
      // generate new identifier if identifier is empty
      if (document.Id == Guid.Empty)
      {
        // The caller's document is changed in place, so it also carries the new identifier, which
        // is returned at the end.
        document.Id = Guid.NewGuid();
      }

      // Upsert: an existing row with this identifier is updated, otherwise a new one is added;
      // SingleOrDefault throws if the identifier matches more than one row.
      DocumentDatabase dbDocument = repository.Document.SingleOrDefault(d => d.Id == document.Id);
      if (dbDocument == null)
      {
        dbDocument = new DocumentDatabase
                     {
                       Id = document.Id
                     };
        repository.Document.Add(dbDocument);
      }

      // SiteId is written on every save, so an updated document is moved to the fixed site.
      dbDocument.SiteId = SiteApplicationId;
      dbDocument.Name = document.FileName;
      dbDocument.Description = document.Description;
      dbDocument.DocumentType = document.MimeType;
      dbDocument.DocumentContent = document.DocumentContent;

      // Link changes are only staged here; the single SaveChanges below commits them together with
      // the document row.
      this.UpdateDocumentObject(document, repository);

      repository.SaveChanges();

      return document.Id;
    }
  }

  /// <summary>
  /// Updates the document object.
  /// </summary>
  /// <param name="updatedDocument">The updated document.</param>
  /// <param name="repository">The repository.</param>
  private void UpdateDocumentObject(Document updatedDocument,
                                    ISpecializedRepositoriesDataContext repository)
  {
    // At most one link per document is expected; SingleOrDefault throws if there are several.
    DocumentObjectDatabase dbDocumentObject = repository.DocumentObject.SingleOrDefault(d => d.DocumentId == updatedDocument.Id);
    if (dbDocumentObject != null)
    {
      if (!updatedDocument.ObjectId.HasValue)
      {
        // The document names no object, so the existing link is deleted.
        repository.DocumentObject.Remove(dbDocumentObject);
      }
      else if (updatedDocument.ObjectId.Value != dbDocumentObject.ObjectId)
      {
        // A changed object replaces the link by removing the old row and adding a new one instead
        // of editing ObjectId in place; an unchanged ObjectId falls through with no change.
        repository.DocumentObject.Remove(dbDocumentObject);

        var newDocumentObject = new DocumentObjectDatabase
                                {
                                  DocumentId = updatedDocument.Id,
                                  ObjectId = updatedDocument.ObjectId.Value
                                };
        repository.DocumentObject.Add(newDocumentObject);
      }
    }
    else
    {
      // With no existing link, one is added only when the document names an object.
      if (updatedDocument.ObjectId.HasValue)
      {
        var newDocumentObject = new DocumentObjectDatabase
                                {
                                  DocumentId = updatedDocument.Id,
                                  ObjectId = updatedDocument.ObjectId.Value
                                };
        repository.DocumentObject.Add(newDocumentObject);
      }
    }
  }

  /// <summary>
  /// Delete a document from the storage.
  /// </summary>
  /// <param name="documentIdentifier">Identifier of the document to be deleted.</param>
  public void DeleteDocument(Guid documentIdentifier)
  {
    using (ISpecializedRepositoriesDataContext repository = this.CreateDataContext())
    {
      // Looks up by identifier only, without the site filter; a missing document is ignored and
      // nothing is saved.
      DocumentDatabase document = repository.Document.SingleOrDefault(d => d.Id == documentIdentifier);
      if (document != null)
      {
        repository.Document.Remove(document);
        repository.SaveChanges();
      }
    }
  }

  #endregion

  /// <summary>
  /// Factory for every data context this repository opens; being internal virtual, a subclass in
  /// the same assembly can supply a different context.
  /// </summary>
  internal virtual ISpecializedRepositoriesDataContext CreateDataContext()
  {
    if (innerRepositoryType != null)
    {
      // Activator.CreateInstance needs a public parameterless constructor on the registered type.
      return (ISpecializedRepositoriesDataContext)Activator.CreateInstance(innerRepositoryType);
    }
    else
    {
      // Without a registration, the context is built from the connection string named
      // DocumentRepository.
      return SpecializedRepository.CreateRepository(ConnectionStringName);
    }
  }

  #region Constants

  /// <summary>
  /// Name of the connection string.
  /// </summary>
  private const string ConnectionStringName = "DocumentRepository";

  /// <summary>
  /// The site application identifier.
  /// </summary>
  private const int SiteApplicationId = 1;

  #endregion

  #region Register

  /// <summary>
  /// Static, so one registration applies to every DocumentRepository instance and stays until it is
  /// replaced.
  /// </summary>
  private static Type innerRepositoryType;

  /// <summary>
  /// Only records the type; each later CreateDataContext call creates a fresh instance of it.
  /// </summary>
  public static void RegisterObjectRepository<T>() where T : ISpecializedRepositoriesDataContext
  {
    innerRepositoryType = typeof(T);
  }


  #endregion
}
