/*
 * Builds the system hierarchy as a lazily produced sequence of top-level nodes: a Data node and an
 * Areas node for each parentless organizational entity, then one Models, one Geographic and one
 * System node. The Data and Areas branches recurse through store children, converting each
 * non-time-series entity and pruning nested nodes that carry no time series according to the model
 * metadata. The fixed nodes group external models, GIS layers, tasks, connectors and performance
 * time series, with Order values 40, 50 and 100 on the three closing nodes.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using Lordetro.Em2s.Application.Entities;

namespace FendaVia.Influx.Hierarchies;

internal sealed class SystemHierarchyBuilder : IHierarchyBuilder
{
    private readonly IEntityStore store;
    private readonly IModelMetadata modelMetaData;

    public SystemHierarchyBuilder(IEntityStore store, IModelMetadata modelMetaData)
    {
        this.store = store;
        this.modelMetaData = modelMetaData;
    }

    /// <summary>
    /// Because of yield return, the store is read only when the caller enumerates, and each
    /// enumeration creates fresh nodes.
    /// </summary>
    public IEnumerable<HierarchyNode> Build()
    {
        var organizationEntities = store.GetEntities<OrganizationalEntity>().Where(e => e.Parent == null).OrderBy(e => e.Name);

        foreach (var entity in organizationEntities)
        {
            yield return this.CreateDataNode(entity);
            yield return this.CreateAreaNode(entity);
        }

        yield return CreateModelsNode();
        yield return CreateGisNode();
        yield return CreateSystemNode();
    }

    private HierarchyNode CreateModelsNode()
    {
        var node = new HierarchyNode(StandardNodes.ModelsNodeId, LocalizableString.FromResource(() => HierarchyResourcesUI.ModelsNode))
                   {
                       Order = 40,
                   };

        var externalModelEntities = new List<EntityBase>();
        externalModelEntities.AddRange(store.GetEntities<ExternalModel>());

        foreach (var child in externalModelEntities.OrderBy(e => e.Name))
        {
            node.AddChild(new EntityHierarchyNode(child));
        }

        return node;
    }

    private HierarchyNode CreateGisNode()
    {
        var node = new HierarchyNode(StandardNodes.GeographicNodeId, LocalizableString.FromResource(() => HierarchyResourcesUI.GeographicNode))
                   {
                       Order = 50,
                   };

        var layerNode = new HierarchyNode(LocalizableString.FromResource(() => HierarchyResourcesUI.Layers));

        var gisEntities = new List<EntityBase>();
        // Both layer kinds are merged before sorting, so they interleave by name under the single
        // Layers node.
        gisEntities.AddRange(store.GetEntities<GisEntitiesLayer>());
        gisEntities.AddRange(store.GetEntities<ExternalWmsLayer>());

        foreach (var child in gisEntities.OrderBy(e => e.Name))
        {
            layerNode.AddChild(new EntityHierarchyNode(child));
        }

        node.AddChild(layerNode);

        return node;
    }

    private HierarchyNode CreateSystemNode()
    {
        var node = new HierarchyNode(LocalizableString.FromResource(() => HierarchyResourcesUI.SystemNode))
                   {
                       Order = 100,
                   };

        var performanceNode = new HierarchyNode(LocalizableString.FromResource(() => HierarchyResourcesUI.PerformanceNode));
        var connectorsNode = new HierarchyNode(LocalizableString.FromResource(() => HierarchyResourcesUI.ConnectorsNode));
        var taskNode = new HierarchyNode(LocalizableString.FromResource(() => HierarchyResourcesUI.TaskNode));

        // Children are added as performance, task, connectors, which fixes their sequence under
        // the System node.
        node.AddChild(performanceNode);
        node.AddChild(taskNode);
        node.AddChild(connectorsNode);

        // Performance series are attached as additional time series of the node, not as child
        // nodes; the exact type comparison on Source excludes types derived from
        // PerformanceTimeSeriesDataSource.
        performanceNode.AdditionalTimeSeries.AddRange(store.GetEntities<ScalarTimeSeries>()
                                                            .Where(t => t.Source != null && t.Source.GetType() == typeof(PerformanceTimeSeriesDataSource))
                                                            .OrderBy(e => e.Name));

        taskNode.AddChildren(store.GetEntities<InfluxEntityTask>().OrderBy(e => e.Name).Select(e => new EntityHierarchyNode(e)));
        connectorsNode.AddChildren(store.GetEntities<InfluxDataConnector>().OrderBy(e => e.Name).Select(e => new EntityHierarchyNode(e)));

        return node;
    }

    private HierarchyNode CreateDataNode(EntityBase entity)
    {
        // Only containers whose direct parent is the organization start the Data branch.
        var children = store.GetEntities<Container>().Where(e => e.Parent == entity).OrderBy(e => e.Name).SelectNonNull(c => ConvertToDataNode(c));

        var parent = new HierarchyNode(LocalizableString.FromResource(() => HierarchyResourcesUI.DataNode), children);

        return parent;
    }

    private HierarchyNode CreateAreaNode(EntityBase entity)
    {
        var childrenEntities = store.GetChildren<IArea>(entity).Cast<EntityBase>().OrderBy(child => child.Name);
        var children = childrenEntities.SelectNonNull(c => ConvertToDataNode(c));
        var areaParent = new HierarchyNode(LocalizableString.FromResource(() => HierarchyResourcesUI.AreasNode), children);

        return areaParent;
    }

    /// <summary>
    /// This method never returns null, so every top-level container or area gets a node; the
    /// HasTimeSeries filter only prunes descendants, dropping a whole subtree when its converted
    /// node reports no time series. Children are sorted by node name after conversion.
    /// </summary>
    private EntityHierarchyNode ConvertToDataNode(EntityBase entity)
    {
        var node = new EntityHierarchyNode(entity);
        store.GetChildren<EntityBase>(entity)
             .Where(e => (e is ITimeSeriesBase) == false)
             .SelectNonNull(c => ConvertToDataNode(c))
             .Where(n => n.HasTimeSeries(modelMetaData, store.Entities))
             .OrderBy(child => child.Name)
             .ForEach(c => { node.AddChild(c); });
        return node;
    }
}
