/*
 * Builds the workspace hierarchy tree: a virtual root with one node per top-level organizational
 * entity, each holding Data, Models, Geographic and System sections plus an Areas section when it
 * has content. The constructor reads the entity store once into two lookups (time series attached
 * to each owner, children of each parent) and reflects over model types for time-series properties
 * marked to show or hide. ConvertToNode then recurses through those lookups to turn each entity
 * into a node whose children are a series folder, an indicators folder and child entity nodes.
 * Sets of visited node ids, threaded through the recursion, stop the same id appearing twice among
 * siblings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lordetro.Em2s.Application.Entities;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.Reporting.Core;
using Lordetro.Em2s.Application.TimeSeries;
using Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Shared;
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.ServiceModel.Publication;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Indicators;
using EntityHierarchyNode = FendaVia.Em2s.Hierarchies.EntityHierarchyNode;
using HierarchyNode = FendaVia.Em2s.Hierarchies.HierarchyNode;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    public class UDWorkspaceHierarchyBuilder : INamedHierarchyBuilder
    {
        private readonly IExecutionEntityStore executionEntityStore;
        private readonly IHierarchyGroupProvider hierarchyGroupProvider;
        private readonly IIndicatorManager indicatorManager;
        private readonly HierarchyEntityChildrenGroupProvider hierarchyEntityChildrenGroupProvider;
        /// <summary>
        /// Keyed by owner entity and filled once in the constructor, so series attached after
        /// construction are not seen by this builder.
        /// </summary>
        private readonly Dictionary<EntityBase, ScalarTimeSeries[]> attachedTimeSeriesPerOwner;
        /// <summary>
        /// Children of each entity, keyed by parent; entities without a parent are not in it and
        /// are reached only through the root queries below.
        /// </summary>
        private readonly Dictionary<EntityBase, EntityBase[]> entitiesPerParent;
        /// <summary>
        /// Per model type, the time-series properties carrying the show attribute; every metadata
        /// type gets an entry, even an empty one.
        /// </summary>
        private readonly Dictionary<Type, List<System.Reflection.PropertyInfo>> propertiesWithShowAttributePerType = new Dictionary<Type, List<System.Reflection.PropertyInfo>>();
        private readonly Dictionary<Type, List<System.Reflection.PropertyInfo>> propertiesWithHideAttributePerType = new Dictionary<Type, List<System.Reflection.PropertyInfo>>();
        
        public UDWorkspaceHierarchyBuilder(IExecutionEntityStore executionEntityStore,
                                         IHierarchyGroupProvider hierarchyGroupProvider,
                                         IIndicatorManager indicatorManager,
                                         IModelMetadata modelMetadata,
                                         HierarchyEntityChildrenGroupProvider hierarchyEntityChildrenGroupProvider = null)
        {
            this.executionEntityStore = executionEntityStore;
            this.hierarchyGroupProvider = hierarchyGroupProvider;
            this.indicatorManager = indicatorManager;
            this.hierarchyEntityChildrenGroupProvider = hierarchyEntityChildrenGroupProvider;
            
            // Mappings without an owner are dropped; the rest are grouped so each owner maps to
            // the array of its attached series.
            this.attachedTimeSeriesPerOwner = executionEntityStore.GetEntities<AttachedScalarTimeSeriesMapping>()
                                                 .Where(timeseries => timeseries.OwnerEntity != null)
                                                 .GroupBy(mapping => mapping.OwnerEntity)
                                                 .ToDictionary(group => group.Key, 
                                                              mappings => mappings.Select(m => m.TimeSeries).ToArray());
            
            this.entitiesPerParent = executionEntityStore.GetEntities<EntityBase>()
                                         .Where(entity => entity.Parent != null)
                                         .GroupBy(entity => entity.Parent)
                                         .ToDictionary(group => group.Key, 
                                                      children => children.ToArray());
            // Must run after the dictionaries above exist, since it fills the two attribute
            // lookups they are declared beside.
            InitializeEntityTypesWithAttributes(modelMetadata);
        }

        /// <summary>
        /// Also passed as the key when asking the children group provider for a grouper.
        /// </summary>
        public string Name => DefaultHierarchyDefinitions.WorkspaceHierarchy;
        
        public HierarchyNode Build(IHierarchyBuilderContext context)
        {
            // Materialized here because CreateVirtualOrganizationsNodes yields lazily.
            var roots = new List<HierarchyNode>(CreateVirtualOrganizationsNodes());
            return new VirtualRootHierarchyNode(LocalizableString.FromString(UDHierarchyDefinitions.UDHierarchyRoot), roots);
        }

        private IEnumerable<HierarchyNode> CreateVirtualOrganizationsNodes()
        {
            // Only parentless organizations become top-level nodes, ordered by name.
            var organizations = executionEntityStore.GetEntities<OrganizationalEntity>()
                                               .Where(e => e.Parent == null)
                                               .OrderBy(e => e.Name);
            
            foreach (var organization in organizations)
            {
                // Data and Areas depend on the organization; Models, Geographic and System do not,
                // so each organization gets its own freshly built copy of those three sections.
                var nodes = new List<HierarchyNode>
                {
                    CreateDataNode(organization),
                    CreateModelsNode(),
                    CreateGisNode(),
                    CreateSystemNode()
                };
                var areasNode = CreateAreaNode(organization);
                // Areas is the only section left out when empty; the other four are always added.
                if (areasNode.Children.Count > 0)
                {
                    nodes.Add(areasNode);
                }
                
                yield return new EntityHierarchyNode(organization, nodes);
            }
        }
        
        private HierarchyNode CreateSystemNode()
        {
            var nodes = new List<HierarchyNode>();
            // Shared by the connector and task sections, so a node id already placed under
            // connectors is skipped among the tasks.
            var visited = new HashSet<Guid>();

            // Only scalar series fed by a performance data source and having a parent qualify;
            // they are grouped per parent so names can be disambiguated, then flattened and sorted
            // by their final display name.
            var performances = executionEntityStore.GetEntities<ScalarTimeSeries>()
                                                   .Where(t => t.Source is PerformanceTimeSeriesDataSource && t.Parent != null)
                                                   .GroupBy(p => p.Parent)
                                                   .Select(BuildPerformanceSerieNodeInfos)
                                                   .SelectMany(x => x)
                                                   .OrderBy(x => x.NodeName)
                                                   .Select(x => new WorkspaceEntityHierarchyNode(x.Series, null, LocalizableString.FromString(x.NodeName)))
                                                   .ToList();

            // Each of the three subsections is added only when it has entries, while the System
            // node itself is always returned with its fixed id.
            if (performances.Count > 0)
            {
                var performancesNode = new HierarchyNode(
                    LocalizableString.FromResource(() => HierarchyResourcesUI.PerformanceNode),
                    performances);
                nodes.Add(performancesNode);
            }

            var connectors = executionEntityStore.GetEntities<DataConnector>()
                                                .OrderBy(e => e.Name)
                                                .SelectNonNull(e => ConvertToNode(e, ref visited))
                                                .ToList();
            if (connectors.Count > 0)
            {
                var connectorsNode = new HierarchyNode(
                    LocalizableString.FromResource(() => HierarchyResourcesUI.ConnectorsNode),
                    connectors);
                nodes.Add(connectorsNode);
            }

            var tasks = executionEntityStore.GetEntities<InfluxEntityTask>()
                                                .OrderBy(e => e.Name)
                                                .SelectNonNull(e => ConvertToNode(e, ref visited))
                                                .ToList();
            if (tasks.Count > 0)
            {
                var tasksNode = new HierarchyNode(
                    LocalizableString.FromResource(() => HierarchyResourcesUI.TaskNode),
                    tasks);
                nodes.Add(tasksNode);
            }

            return new HierarchyNode(
                LocalizableString.FromResource(() => HierarchyResourcesUI.SystemNode),
                nodes,
                StandardNodes.SystemNodeId);
        }
        
        /// <summary>
        /// Names every series of one parent. With one series under parent "Pump A" the name is the
        /// base string plus " - Pump A"; with two series named "Flow" and "Head" they become "... -
        /// Pump A - Flow" and "... - Pump A - Head".
        /// </summary>
        private List<PerformanceSerieNodeInfo> BuildPerformanceSerieNodeInfos(IGrouping<EntityBase, ScalarTimeSeries> timeSeriesByParentGroup)
        {
            var list = new List<PerformanceSerieNodeInfo>();

            var baseName = LocalizableString.FromResource(() => SystemResources.PerformanceTimeSeries);
            // The group is counted first because the suffix is only added when the parent has more
            // than one series; an unnamed series never gets the suffix.
            int count = timeSeriesByParentGroup.Count();
            foreach (var pSerie in timeSeriesByParentGroup)
            {
                string name = $"{baseName} - {pSerie.Parent.Name}";
                
                if (count > 1 && !string.IsNullOrEmpty(pSerie.Name))
                {
                    name += " - " + pSerie.Name;
                }
                
                list.Add(new PerformanceSerieNodeInfo()
                {
                    NodeName = name,
                    Series = pSerie,
                });
            }

            return list;
        }
        
        private HierarchyNode CreateGisNode()
        {
            // Layer entities are wrapped directly, without ConvertToNode, so the hidden flag is
            // not checked and no children, series or indicators are expanded.
            var layerNodesList = new List<HierarchyNode>();
            var layerEntitiesList = new List<EntityBase>();
            layerEntitiesList.AddRange(executionEntityStore.GetEntities<GisEntitiesLayer>());
            layerEntitiesList.AddRange(executionEntityStore.GetEntities<ExternalWmsLayer>());
            foreach (var child in layerEntitiesList.OrderBy(e => e.Name))
            {
                layerNodesList.Add(new EntityHierarchyNode(child));    
            }
            
            // The Layers node is always created, even with no layers, and is the only child of the
            // Geographic node.
            var layersNode = new HierarchyNode(
                LocalizableString.FromResource(() => HierarchyResourcesUI.Layers),
                layerNodesList);
            
            var geographicNode = new HierarchyNode(
                LocalizableString.FromResource(() => HierarchyResourcesUI.GeographicNode),
                new List<HierarchyNode> { layersNode },
                StandardNodes.GeographicNodeId);

            return geographicNode;
        }
        
        private HierarchyNode CreateModelsNode()
        {
            // One set for the whole Models section, so an id already placed under one group is not
            // repeated in a later group or among the ungrouped entities.
            var visited = new HashSet<Guid>();
            // Only parentless models are roots; every catchment collection is a root regardless of
            // parent.
            var models = executionEntityStore.GetEntities<Model>()
                .Where(model => model.Parent == null);
            
            var catchmentCollections = executionEntityStore
                .GetEntities<ModellingCatchmentCollection>();

            var rootEntities = new List<EntityBase>();
            rootEntities.AddRange(models);
            rootEntities.AddRange(catchmentCollections);
            
            var nodes = new List<HierarchyNode>();
            // Groups are visited in order of their localized label, and an entity matches a group
            // when its runtime type is assignable to it.
            foreach (var entityGroups in hierarchyGroupProvider.GetGroups().OrderBy(x => x.LocalizedString.Value))
            {
                // This query is lazy over rootEntities, so the nodes are built into a list before
                // the matching entities are removed; removing first would leave the query empty.
                var entitiesFromGroup = rootEntities.Where(model => entityGroups.IsAssignableFrom(model.GetType()));
                if (entitiesFromGroup.Any())
                {
                    var entityNodes = entitiesFromGroup.SelectNonNull(e => ConvertToNode(e, ref visited))
                        .ToList();
                    // Removing claimed entities means an entity appears only in the first matching
                    // group and not again in the ungrouped list.
                    rootEntities.RemoveItems(entitiesFromGroup);
                    // The group node is added even if all of its entities were hidden or empty and
                    // produced no nodes.
                    var entitiesToGroupNode = new HierarchyNode(entityGroups.LocalizedString, entityNodes);
                    nodes.Add(entitiesToGroupNode);
                }
            }
            
            // Whatever no group claimed is listed directly, by name.
            foreach (var entity in rootEntities.OrderBy(x => x.Name))
            {
                var node = ConvertToNode(entity, ref visited);
                if (node != null)
                {
                    nodes.Add(node);
                }
            }

            return new HierarchyNode(
                LocalizableString.FromResource(() => HierarchyResourcesUI.ModelsNode),
                nodes,
                StandardNodes.ModelsNodeId);
        }
        
        private HierarchyNode CreateAreaNode(EntityBase entity)
        {
            var nodes = new List<HierarchyNode>();
            
            // Each area starts with its own visited set, so ids seen under one area do not
            // suppress nodes under another.
            foreach (var child in executionEntityStore.GetChildren<IArea>(entity).Cast<EntityBase>().OrderBy(child => child.Name))
            {
                var visited = new HashSet<Guid>();
                var node = ConvertToNode(child, ref visited);
                if (node != null)
                {
                    nodes.Add(node);
                }
            }
            
            var areasNode = new HierarchyNode(
                LocalizableString.FromResource(() => HierarchyResourcesUI.AreasNode),
                nodes);
            
            return areasNode;
        }
        
        private HierarchyNode CreateDataNode(EntityBase entity)
        {
            // Only containers whose parent is this organization are listed, by name, each with its
            // own visited set.
            var containers = executionEntityStore.GetEntities<Container>()
                .Where(e => e.Parent == entity)
                .OrderBy(e => e.Name);
            var containerNodes = new List<HierarchyNode>();
            foreach (var container in containers)
            {
                var visited = new HashSet<Guid>();
                var node = ConvertToNode(container, ref visited);
                if (node != null)
                {
                    containerNodes.Add(node);
                }
            }
            
            var dataNode = new HierarchyNode(    
                LocalizableString.FromResource(() => HierarchyResourcesUI.DataNode),
                containerNodes);
            
            return dataNode;
        }
        
        /// <summary>
        /// Returns null for a hidden entity or one that ends up with nothing under it, so empty
        /// branches drop out and the parent may then drop out too. Ids of the nodes placed under
        /// this entity are added to parentVisited, which the caller uses to filter this node's
        /// siblings.
        /// </summary>
        private EntityHierarchyNode ConvertToNode(EntityBase entity, ref HashSet<Guid> parentVisited)
        {
            if (entity is InfluxEntity influxEntity && influxEntity.IsHidden)
            {
                return null;
            }
            
            // Collects the ids placed under this entity's own children; it is merged into
            // parentVisited before this entity's direct children are filtered.
            var visited = new HashSet<Guid>();
            // A fresh list is returned, so adding to it does not change the cached arrays.
            var timeSeries = GetTimeSeries(entity);

            var markedToShowSeries = GetMarkedToShowSeries(entity);
            timeSeries.AddRange(markedToShowSeries);
            
            var children = GetChildrenEntities(entity);
            var childrenNodesList = new List<HierarchyNode>();
            foreach (var child in children.OrderBy(e => e.Name))
            {
                var timeSeriesAssociationEntity = child as TimeSeriesBase;
                
                // Child entities that are time series go into the Series folder instead of
                // becoming entity nodes.
                if (timeSeriesAssociationEntity != null)
                {
                    timeSeries.Add(timeSeriesAssociationEntity);
                }
                else
                {
                    var node = ConvertToNode(child, ref visited);
                    if (node != null)
                    {
                        childrenNodesList.Add(node);
                    }
                }
            }
            
            var hiddenSerie = GetMarkedToHideSeries(entity);
            // A series marked to hide is removed wherever it came from (attached, child or
            // property) unless a property also marks it to show, so show wins.
            timeSeries.RemoveItems(hiddenSerie.Where(serie => !markedToShowSeries.Contains(serie)));

            var seriesNode = GetTimeSeriesNode(timeSeries);
            var indicatorsNode = GetIndicatorsNode(entity);
            
            // Merges ids from deeper levels first, so ProcessChildren skips child nodes whose ids
            // already occur under a sibling processed earlier.
            parentVisited.AddRange(visited);
            var nodes = ProcessChildren(entity, parentVisited, childrenNodesList, seriesNode, indicatorsNode);
            if (nodes.Any())
            {
                return new WorkspaceEntityHierarchyNode(entity, nodes.ToArray(), new HierarchyEmptyDataSource());
            }
            
            return null;
        }
        
        /// <summary>
        /// Areas also take the entities associated with them, ahead of their ordinary children.
        /// </summary>
        private List<EntityBase> GetChildrenEntities(EntityBase entity)
        {
            var entities = new List<EntityBase>();

            if (entity is Area area)
            {
                entities.AddRange(GetEntitiesAssociatedToArea(area));
            }

            if (entitiesPerParent.TryGetValue(entity, out var children))
            {
                entities.AddRange(children);
            }

            return entities;
        }
        
        private List<TimeSeriesBase> GetTimeSeries(EntityBase entity)
        {
            var timeSeries = new List<TimeSeriesBase>();
            
            if (attachedTimeSeriesPerOwner.TryGetValue(entity, out var result))
            {
                timeSeries.AddRange(result);
            }

            return timeSeries;
        }
        
        /// <summary>
        /// Builds the visible children in a fixed order: Series folder, Indicators folder, then
        /// child entity nodes. Each is added only if its id is not yet in parentVisited, and its id
        /// is recorded there, so the same id is not emitted twice for nodes that share the set.
        /// </summary>
        private IEnumerable<HierarchyNode> ProcessChildren(EntityBase entity, HashSet<Guid> parentVisited, List<HierarchyNode> childrenNodes, HierarchyNode seriesNode, HierarchyNode indicatorsNode)
        {
            var output = new List<HierarchyNode>();

            if (seriesNode != null && !parentVisited.Contains(seriesNode.Id))
            {
                output.Add(seriesNode);
                parentVisited.Add(seriesNode.Id);
            }

            if (indicatorsNode != null && !parentVisited.Contains(indicatorsNode.Id))
            {
                output.Add(indicatorsNode);
                parentVisited.Add(indicatorsNode.Id);
            }

            foreach (var childNode in childrenNodes)
            {
                if (!parentVisited.Contains(childNode.Id))
                {
                    output.Add(childNode);
                    parentVisited.Add(childNode.Id);
                }
            }
            
            return GroupChildrenNodes(entity.GetType(), output);
        }
        
        /// <summary>
        /// Without a group provider the list is returned as is; otherwise the grouper for this
        /// hierarchy name and the entity's runtime type decides the final layout.
        /// </summary>
        private IEnumerable<HierarchyNode> GroupChildrenNodes(Type entityType, IEnumerable<HierarchyNode> children)
        {
            if (hierarchyEntityChildrenGroupProvider == null)
            {
                return children;
            }

            return hierarchyEntityChildrenGroupProvider
                .GetGrouper(Name, entityType)
                .Group(children);
        }
        
        private HierarchyNode GetTimeSeriesNode(List<TimeSeriesBase> timeSeries)
        {
            // Null tells ProcessChildren to add no Series folder.
            if (timeSeries.Count == 0)
            {
                return null;
            }

            // Duplicates, such as a series that is both attached and a child, are collapsed before
            // sorting by name.
            var timeSeriesNodes = timeSeries.Distinct()
                .OrderBy(s => s.Name)
                .Select(ts =>
                {
                    IReadOnlyList<HierarchyNode> children = Array.Empty<HierarchyNode>();
                    // Only scalar series get sub-nodes, for their threshold and target references;
                    // other series are leaves.
                    if (ts is ScalarTimeSeries scalarTimeSeriesInstance)
                        children = GetChildrenScalarTimeSeries(scalarTimeSeriesInstance);

                    return new WorkspaceEntityHierarchyNode(ts, children, ts.CreateDataSource());
                })
                .ToList();

            var node = new HierarchyNode(
                LocalizableString.FromResource(() => HierarchyResourcesUI.SeriesNode), timeSeriesNodes, null, true);

            return node;
        }

        /// <summary>
        /// Yields five values in a fixed order, critical upper, warning upper, critical lower,
        /// warning lower, then target, with null where a reference or its instance is missing.
        /// </summary>
        private static IEnumerable<ScalarTimeSeries> RetrieveAdditionalTimeSeries(ScalarTimeSeries timeSeries)
        {
            yield return timeSeries.CriticalUpperThresholdReference?.Instance;
            yield return timeSeries.WarningUpperThresholdReference?.Instance;
            yield return timeSeries.CriticalLowerThresholdReference?.Instance;
            yield return timeSeries.WarningLowerThresholdReference?.Instance;
            yield return timeSeries.TargetReference?.Instance;
        }
        
        /// <summary>
        /// Nulls are skipped, so the sub-nodes keep the order above instead of being sorted by
        /// name.
        /// </summary>
        private static IReadOnlyList<HierarchyNode> GetChildrenScalarTimeSeries(ScalarTimeSeries parentScalarTimeSeries)
        {
            var result = new List<HierarchyNode>();

            foreach (var timeSeries in RetrieveAdditionalTimeSeries(parentScalarTimeSeries))
            {                
                if (timeSeries != null)
                    result.Add(GetChildScalarTimeSeries(timeSeries));
            }

            return result.AsReadOnly();
        }
        
        private static HierarchyNode GetChildScalarTimeSeries(ScalarTimeSeries scalarTimeSeriesInstance)
        {
            return new WorkspaceEntityHierarchyNode(scalarTimeSeriesInstance, scalarTimeSeriesInstance.CreateDataSource());
        }

        /// <summary>
        /// Indicators are looked up by the entity's runtime type, and only scalar ones are kept,
        /// each bound to this entity and sorted by node name.
        /// </summary>
        private HierarchyNode GetIndicatorsNode(EntityBase entity)
        {
            var indicatorsNodeList = indicatorManager.GetIndicators(entity.GetType())
                .OfType<ScalarIndicator>()
                .Select(i => new ScalarIndicatorHierarchyNode(entity, i))
                .OrderBy(i => i.Name)
                .ToList();
            
            // Null tells ProcessChildren to add no Indicators folder.
            if (!indicatorsNodeList.Any())
            {
                return null;
            }
            
            return new HierarchyNode(LocalizableString.FromResource(() => HierarchyResourcesUI.IndicatorsNode), indicatorsNodeList, null, true);;
        }

        /// <summary>
        /// Geographic areas contribute the localizable entities the store finds inside them; every
        /// area then passes the list to AssignAdditionalChildren, whose returned list replaces it.
        /// Only EntityBase instances survive, sorted by name.
        /// </summary>
        private EntityBase[] GetEntitiesAssociatedToArea(Area area)
        {
            var entities = new List<IEntityBase>();
            if (area is IGeographicArea geographicArea)
            {
                var firstLevelChildren = executionEntityStore.GetEntitiesInsideArea<ILocalizableEntity>(geographicArea);
                entities.AddRange(firstLevelChildren);
            }

            entities = area.AssignAdditionalChildren(entities);

            return entities
                .OfType<EntityBase>()
                .OrderBy(entity => entity.Name)
                .ToArray();
        }
        
        /// <summary>
        /// Looked up by exact runtime type, so a type absent from the model metadata yields
        /// nothing. Values that are null or not a time series are dropped.
        /// </summary>
        private IEnumerable<TimeSeriesBase> GetMarkedToShowSeries(EntityBase entity)
        {
            var type = entity.GetType();
            // The result is lazy, so the property getters are read again each time it is
            // enumerated, as in the Contains check in ConvertToNode.
            if (!propertiesWithShowAttributePerType.ContainsKey(type))
            {
                return Enumerable.Empty<TimeSeriesBase>();
            }
            return propertiesWithShowAttributePerType[type]
                .SelectNonNull(propInfo => propInfo.GetValue(entity) as TimeSeriesBase);
        }

        /// <summary>
        /// Mirrors GetMarkedToShowSeries for the hide attribute; the caller removes these unless
        /// they are also marked to show.
        /// </summary>
        private IEnumerable<TimeSeriesBase> GetMarkedToHideSeries(EntityBase entity)
        {
            var type = entity.GetType();
            if (!propertiesWithHideAttributePerType.ContainsKey(type))
            {
                return Enumerable.Empty<TimeSeriesBase>();
            }
            return propertiesWithHideAttributePerType[type]
                .SelectNonNull(propInfo => propInfo.GetValue(entity) as TimeSeriesBase);
        }
        /// <summary>
        /// Adds an entry for every CLR type in the metadata before scanning it, because
        /// InitPropertiesInfoForType indexes the dictionaries without checking.
        /// </summary>
        private void InitializeEntityTypesWithAttributes(IModelMetadata modelMetadata)
        {
            var types = modelMetadata.Types.Select(t => t.ClrType);
            
            foreach (Type type in types)
            {
                // The guards stop Add from throwing when a type is listed more than once.
                if (!propertiesWithShowAttributePerType.ContainsKey(type))
                {
                    propertiesWithShowAttributePerType.Add(type, new List<System.Reflection.PropertyInfo>());
                }
                if (!propertiesWithHideAttributePerType.ContainsKey(type))
                {
                    propertiesWithHideAttributePerType.Add(type, new List<System.Reflection.PropertyInfo>());
                }
                InitPropertiesInfoForType(type);
            }
        }

        private void InitPropertiesInfoForType(Type type)
        {
            // Takes public properties whose declared type derives from TimeSeriesBase;
            // IsSubclassOf is false for TimeSeriesBase itself, so a property typed exactly
            // TimeSeriesBase is never considered.
            var timeseriesProperties = type.GetProperties()
                .Where(p => p.PropertyType.IsSubclassOf(typeof(TimeSeriesBase)));
            
            foreach (var timeseriesProperty in timeseriesProperties)
            {
                // A property carrying both attributes lands in both lists; ConvertToNode then
                // keeps its series visible.
                foreach (var attribute in timeseriesProperty.GetCustomAttributes())
                {
                    if (attribute is ShowTimeSeriesInHierarchyAttribute)
                    {
                        propertiesWithShowAttributePerType[type].Add(timeseriesProperty);
                    }
                    else if (attribute is HideTimeSeriesInHierarchyAttribute)
                    {
                        propertiesWithHideAttributePerType[type].Add(timeseriesProperty);
                    }
                }
            }
        }
    }
}
