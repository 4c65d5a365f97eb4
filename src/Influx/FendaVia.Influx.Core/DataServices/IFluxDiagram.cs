/*
 * Manages flux diagrams. It lists all diagrams or those under one hierarchy, and fetches one with
 * its permission details by its own ID or by a parent ID. It also creates, copies and deletes
 * diagrams, and updates either the item or its diagram content.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FendaVia.Influx.DataServices;

public interface IFluxDiagramManager
{
    IEnumerable<FluxDiagramItem> GetFluxDiagrams();

    FluxDiagramItemWithPermission GetFluxDiagramByParent(Guid id);

    IEnumerable<FluxDiagramItem> GetFluxDiagrams(Guid hierarchyId);

    FluxDiagramItemWithPermission GetFluxDiagram(Guid id);

    void CreateFluxDiagram(FluxDiagramItem item);

    void CopyFluxDiagram(Guid id);

    void UpdateFluxDiagram(Guid id, FluxDiagramItem fluxDiagram);

    void UpdateFluxDiagramContent(Guid id, SpecializedRepositories.Diagram diagram);

    void DeleteFluxDiagram(Guid id);
}
