/*
 * Stores flux diagrams as rows of a shared versioned-string table, tagged with a fixed repository
 * name. Each row keeps the diagram's parents, content and background layout as JSON in one column.
 * The background's document is stored through the document repository, and the JSON holds only its
 * id. Each public method opens and disposes its own data context from the factory, so no tracked
 * entities outlive a call. Reads rebuild the diagram from the JSON and fetch the document, while
 * saves insert a new row or rewrite the existing one, replacing the stored document only when its
 * identity changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using FendaVia.Em2s;

namespace FendaVia.Influx.SpecializedRepositories;

public class FluxDiagramRepository(
    ISpecializedRepositoriesFactory specializedRepositoriesFactory,
    IDocumentRepository documentRepository)
    : IFluxDiagramRepository
{
    /// <summary>
    /// Every query filters on this value, so rows belonging to other repositories in the same table
    /// are never returned, changed or removed here.
    /// </summary>
    private const string RepositoryName = "FluxDiagram";

    public IReadOnlyList<FluxDiagram> GetAll()
    {
        using var dataContext = CreateDataContext();
        // Each matching row goes through FromVersionedStringRepository, which also queries the
        // document repository for every row whose JSON carries a background document id.
        var fluxDiagrams =
            dataContext.VersionedStringRepository.Where(vsrd => vsrd.RepositoryName == RepositoryName)
                .Select(FromVersionedStringRepository)
                .ToList();
        return fluxDiagrams;
    }

    public FluxDiagram Get(Guid fluxDiagramId)
    {
        using var dataContext = CreateDataContext();
        // SingleOrDefault throws if two rows share this name and id; when none matches, Get
        // returns null to the caller.
        var fluxDiagramDb = dataContext.VersionedStringRepository.SingleOrDefault(vsrd =>
            vsrd.RepositoryName == RepositoryName && vsrd.Id == fluxDiagramId);
        if (fluxDiagramDb is null) return null;
        var fluxDiagram = FromVersionedStringRepository(fluxDiagramDb);
        return fluxDiagram;
    }

    public void Save(FluxDiagram fluxDiagram)
    {
        FendaVia.Em2s.ValidationHelper.IsNotNull(fluxDiagram, nameof(fluxDiagram));

        using var dataContext = CreateDataContext();
        // Any document save or delete runs inside this call, before SaveChanges commits the row;
        // on an insert the new row id is written back to the passed diagram.
        AddOrUpdateFluxDiagram(fluxDiagram, dataContext);
        dataContext.SaveChanges();
    }

    public void Delete(FluxDiagram fluxDiagram)
    {
        using var dataContext = CreateDataContext();
        var fluxDiagramDb = dataContext.VersionedStringRepository.SingleOrDefault(vsrd =>
            vsrd.RepositoryName == RepositoryName && vsrd.Id == fluxDiagram.Id);
        // With no stored row the method returns early, so the background document is not deleted
        // either.
        if (fluxDiagramDb is null) return;

        // The document removed is the one on the passed object, not the id recorded in the row's
        // JSON.
        if (fluxDiagram.Diagram?.Background?.Document is not null)
        {
            documentRepository.DeleteDocument(fluxDiagram.Diagram.Background.Document.Id);
        }

        dataContext.VersionedStringRepository.Remove(fluxDiagramDb);
        dataContext.SaveChanges();
    }

    private void AddOrUpdateFluxDiagram(FluxDiagram fluxDiagram, ISpecializedRepositoriesDataContext dataContext)
    {
        // An empty Id marks a new diagram, so the lookup is skipped; a non-empty Id with no
        // matching row also goes to the add path and keeps that Id.
        var fluxDiagramDb = fluxDiagram.Id == Guid.Empty
            ? null
            : dataContext.VersionedStringRepository.SingleOrDefault(vsrd =>
                vsrd.RepositoryName == RepositoryName && vsrd.Id == fluxDiagram.Id);

        if (fluxDiagramDb is null)
        {
            AddFluxDiagram(fluxDiagram, dataContext);
            return;
        }

        UpdateFluxDiagram(fluxDiagram, fluxDiagramDb);
    }

    private void AddFluxDiagram(FluxDiagram fluxDiagram, ISpecializedRepositoriesDataContext dataContext)
    {
        Guid? documentId = null;
        // The document is saved first so that the id it returns can be written into the background
        // JSON.
        if (fluxDiagram.Diagram?.Background?.Document is not null)
        {
            documentId = documentRepository.SaveDocument(fluxDiagram.Diagram?.Background?.Document);
        }

        var configuration = new FluxDiagramConfiguration
        {
            Parents = fluxDiagram.Parents,
            Content = fluxDiagram.Diagram?.Content,
            Background = fluxDiagram.Diagram?.Background is null
                ? null
                : new BackgroundStorage
                {
                    X = fluxDiagram.Diagram.Background.X,
                    Y = fluxDiagram.Diagram.Background.Y,
                    Height = fluxDiagram.Diagram.Background.Height,
                    Width = fluxDiagram.Diagram.Background.Width,
                    DocumentId = documentId
                }
        };
        var serializedConfiguration = JsonHelper.SerializeModelToJson(configuration);

        var newFluxDiagramDb = new VersionedStringRepositoryDatabase
        {
            Name = fluxDiagram.Name,
            Id = fluxDiagram.Id == Guid.Empty ? Guid.NewGuid() : fluxDiagram.Id,
            Description = fluxDiagram.Description,
            SerializedConfiguration = serializedConfiguration,
            RepositoryName = RepositoryName,
            StartConfigurationVersionId = 1
        };
        dataContext.VersionedStringRepository.Add(newFluxDiagramDb);
        // Copying the id back lets the caller read the row's id once Save returns.
        fluxDiagram.Id = newFluxDiagramDb.Id;
    }

    private void UpdateFluxDiagram(FluxDiagram fluxDiagram, VersionedStringRepositoryDatabase fluxDiagramDb)
    {
        // This parse has no blank-column check like the read path; a JSON null gives a null
        // configuration, which DocumentChanged treats as having no old document.
        var fluxDiagramConfiguration = JsonSerializer.Deserialize<FluxDiagramConfiguration>(fluxDiagramDb.SerializedConfiguration);
        Guid? documentId = null;

        // On a change, the old stored document is deleted and the new one, if any, is saved to
        // obtain its id.
        if (DocumentChanged(fluxDiagram, fluxDiagramConfiguration))
        {
            if (fluxDiagramConfiguration?.Background?.DocumentId is not null &&
                fluxDiagramConfiguration?.Background?.DocumentId != Guid.Empty)
            {
                documentRepository.DeleteDocument(fluxDiagramConfiguration.Background.DocumentId.Value);
            }

            if (fluxDiagram.Diagram?.Background?.Document is not null)
            {
                documentId = documentRepository.SaveDocument(fluxDiagram.Diagram.Background.Document);
            }
        }
        else
        {
            // Here both sides are absent or share the same id, so this reproduces the id already
            // stored.
            documentId = fluxDiagram.Diagram?.Background?.Document?.Id;
        }

        var updatedFluxDiagramConfiguration = new FluxDiagramConfiguration
        {
            Parents = fluxDiagram.Parents,
            Content = fluxDiagram.Diagram?.Content,
            Background = fluxDiagram.Diagram?.Background is null
                ? null
                : new BackgroundStorage
                {
                    X = fluxDiagram.Diagram.Background.X,
                    Y = fluxDiagram.Diagram.Background.Y,
                    Height = fluxDiagram.Diagram.Background.Height,
                    Width = fluxDiagram.Diagram.Background.Width,
                    DocumentId = documentId
                }
        };

        var serializedConfiguration = JsonHelper.SerializeModelToJson(updatedFluxDiagramConfiguration);

        fluxDiagramDb.Name = fluxDiagram.Name;
        fluxDiagramDb.Description = fluxDiagram.Description;
        fluxDiagramDb.SerializedConfiguration = serializedConfiguration;
    }

    /// <summary>
    /// Both absent gives false, exactly one absent gives true, otherwise the ids are compared; for
    /// example, a stored Guid.Empty with no new document counts as both absent, so false.
    /// </summary>
    private bool DocumentChanged(FluxDiagram fluxDiagram, FluxDiagramConfiguration? fluxDiagramConfiguration)
    {
        var newDocumentIsNull     =     fluxDiagram.Diagram?.Background?.Document == null;
        var oldDocumentIsNull     = fluxDiagramConfiguration?.Background?.DocumentId == null ||
                                    fluxDiagramConfiguration?.Background?.DocumentId == Guid.Empty;
        if (newDocumentIsNull && oldDocumentIsNull) return false;
        if (newDocumentIsNull || oldDocumentIsNull) return true;
        // The two earlier returns ensure both sides are non-null here, so the dereferences cannot
        // fail.
        return fluxDiagram.Diagram.Background.Document.Id != fluxDiagramConfiguration.Background.DocumentId.Value;
    }

    private FluxDiagram FromVersionedStringRepository(VersionedStringRepositoryDatabase vsrd)
    {
        Document? document = null;
        FluxDiagramConfiguration? fluxDiagramConfiguration = null;
        BackgroundStorage? backgroundStorage = null;
        
        // A blank column yields a diagram with null parents, content and background, but still
        // with its id, name and description.
        if (!string.IsNullOrWhiteSpace(vsrd.SerializedConfiguration))
        {
            fluxDiagramConfiguration = JsonSerializer.Deserialize<FluxDiagramConfiguration>(vsrd.SerializedConfiguration);
            backgroundStorage = fluxDiagramConfiguration?.Background;
            if (backgroundStorage?.DocumentId is not null)
            {
                // FirstOrDefault gives null when the referenced document no longer exists, and the
                // background is still built without it.
                document = documentRepository.GetDocuments(new DocumentQuery
                {
                    DocumentId = backgroundStorage.DocumentId.Value
                }).FirstOrDefault();
            }
        }

        // Diagram is always created on read, even when nothing was stored, so callers only need to
        // null-check its members.
        var fluxDiagram = new FluxDiagram
        {
            Id = vsrd.Id,
            Name = vsrd.Name,
            Description = vsrd.Description,
            Parents = fluxDiagramConfiguration?.Parents,
            Diagram = new Diagram
            {
                Content = fluxDiagramConfiguration?.Content,
                Background = backgroundStorage is null
                    ? null
                    : new Background
                    {
                        X = backgroundStorage.X, Y = backgroundStorage.Y, Height = backgroundStorage.Height,
                        Width = backgroundStorage.Width, Document = document
                    }
            }
        };
        return fluxDiagram;
    }

    /// <summary>
    /// Each call returns a new context; the public methods dispose it through their using
    /// declarations.
    /// </summary>
    private ISpecializedRepositoriesDataContext CreateDataContext() => specializedRepositoriesFactory.CreateDataContext();
}
