/*
 * Finds pump stations under a hierarchy node by collecting the node's children in the UD entity
 * hierarchy. The search is widened when the node is an organizational entity. It then keeps the
 * distinct water pump station entities found beneath the collected nodes.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Core;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Influx.Em2sExtensions.Hierarchies;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;
using Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Shared.Services;
using Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Water.Entities;
using Lordetro.Em2s.Application.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using EntityHierarchyNode = FendaVia.Em2s.Hierarchies.EntityHierarchyNode;

namespace FendaVia.Influx.Em2sExtensions;

public class UDPumpAndEnergyMonitoringNavigationService
    : IPumpAndEnergyMonitoringNavigationService
{
    private readonly IUDHierarchyService hierarchyService;
    private readonly IExecutionEntityStore store;

    public UDPumpAndEnergyMonitoringNavigationService(
        IUDHierarchyService hierarchyService,
        IExecutionEntityStore store)
    {
        this.store = store;
        this.hierarchyService = hierarchyService;
    }
    public IWaterPumpStationBase[] GetStations(Guid parentNodeId)
    {
        var entity = store.GetEntities<OrganizationalEntity>().FirstOrDefault(o => o.Id == parentNodeId);
        var childrenNodeView = hierarchyService.GetChildren(UDHierarchyDefinitions.UDEntityHierarchy, parentNodeId).ToList();
        // When parentNodeId matches an organizational entity in the store, the children of each
        // node returned by DefaultHierarchyBuilder are added as well.
        if (entity != null)
        {
            new DefaultHierarchyBuilder(store).Build().ForEach(node =>
            {
                childrenNodeView.AddRange(hierarchyService.GetChildren(UDHierarchyDefinitions.UDEntityHierarchy, node.Id));
            });
        }
        // The collected views are walked through their Children, and only entity nodes with an
        // entity are kept. Distinct removes stations reached through more than one collected node.
        // The result is an empty array when no entity implements IWaterPumpStationBase.
        return childrenNodeView
          .RecursiveSelect(c => c.Children)
          .Where(n => n.Node is EntityHierarchyNode e && e.Entity != null)
          .Select(n => ((EntityHierarchyNode)n.Node).Entity)
          .OfType<IWaterPumpStationBase>()
          .Distinct()
          .ToArray();
    }

}
