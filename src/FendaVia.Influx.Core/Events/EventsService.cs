/*
 * Gathers the events a user may see for an entity subtree of the entity hierarchy. GetEntityNode
 * picks the starting nodes, and GetEventsAsync expands each one into the entities below it,
 * keeping those the authorization checker allows. BuildEvents then pairs the fetched events with
 * those entities. A set of event ids shared across the BuildEvents calls of one request keeps each
 * event in the result once, because the starting nodes can overlap.
 */
namespace FendaVia.Influx.Events
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Em2s;
    using Em2s.Hierarchies;
    using Em2sExtensions.Hierarchies;
    using Influx.Security.Permissions;
    using Lordetro.Em2s.Application.Authorization;

    public class EventsService : IEventsService
    {
        private readonly IHierarchyService hierarchyService;
        private readonly IHierarchyView hierarchyView;
        private readonly IEventManager eventManager;
        private readonly IAuthorizationChecker authorizationChecker;

        public EventsService(IHierarchyService hierarchyService, IHierarchyView hierarchyView, IEventManager eventManager, IAuthorizationChecker authorizationChecker)
        {
            this.hierarchyService = hierarchyService;
            this.hierarchyView = hierarchyView;
            this.eventManager = eventManager;
            this.authorizationChecker = authorizationChecker;
        }

        private List<HierarchyNodeView> GetEntityNode(Guid? entityId)
        {
            HierarchyDefinition hierarchyDefinition = this.hierarchyService.GetDefinition(UDHierarchyDefinitions.UDEntityHierarchy);

            var res = new List<HierarchyNodeView>();
            // With an id, only that node is returned. Without one, the root and its direct
            // children are returned; the root pass already covers the children's subtrees, so
            // their events are caught by the dedup set.
            if (entityId.HasValue)
            {
                HierarchyNodeView hierarchyNodeView = this.hierarchyService.GetNode(hierarchyDefinition, entityId.Value, hierarchyView);

                res.Add(hierarchyNodeView);
            }
            else
            {
                HierarchyNodeView rootHierarchyNodeView = this.hierarchyService.GetRootNode(hierarchyDefinition, hierarchyView);

                res.Add(rootHierarchyNodeView);
                res.AddRange(rootHierarchyNodeView.Children);
            }

            return res;
        }

        public Task<EventWithParentEntity[]> GetEventsAsync(EventQuery query, Guid? entityId)
        {
            var processedEvents = new HashSet<long>();
            var childs = this.GetEntityNode(entityId);
            // Fetched once for the whole request and matched against each node's entities in
            // memory.
            var allEvents = this.eventManager.GetList(query);

            var result = new List<EventWithParentEntity>();
            foreach (var node in childs.SelectNonNull())
            {
                var nodesChilds = new List<EntityHierarchyNode>();
                if (node.Node is EntityHierarchyNode newNode)
                {
                    nodesChilds.Add(newNode);
                }

                if (node.HasChildren)
                {
                    // Adds the nodes below this one that RecursiveSelect yields, keeping only
                    // entity nodes.
                    var childEventsEntityHierarchies = node.Children.RecursiveSelect(n => n.Children).Select(nodeView => nodeView.Node).OfType<EntityHierarchyNode>();
                    nodesChilds.AddRange(childEventsEntityHierarchies);
                }

                // Deferred query: the filter, and so CanViewEvents, runs once for Any and again
                // inside the join in BuildEvents.
                var childEvents = nodesChilds.Select(node => node.Entity).Where(entity => this.authorizationChecker.CanViewEvents(entity.Id));
                if (childEvents.Any())
                {
                    var events = this.BuildEvents(processedEvents, allEvents, childEvents);
                    result.AddRange(events);
                }
            }

            // All the work is synchronous, so the task is already completed when returned.
            return Task.FromResult(result.ToArray());
        }

        private List<EventWithParentEntity> BuildEvents(HashSet<long> processedEvents, IEventPersistenceInfo[] allEvents, IEnumerable<EntityBase> authorizedEntities)
        {
            var result = new List<EventWithParentEntity>();
            // Inner join on the event's EntityId and the entity Id. Events on entities outside
            // this node's authorized set drop out, and the output follows the order of allEvents.
            foreach (var e in allEvents.Join(
                authorizedEntities,
                currentEvent => currentEvent.EntityId,
                child => child.Id,
                (currentEevnt, child) => new { childEvents = currentEevnt, child = child }).ToArray())
            {
                // An event already emitted for an earlier node is skipped. Example: with no entity
                // id, the root pass emits an event on an entity under child A, so A's own pass
                // adds nothing for it.
                if (e.childEvents != null && !processedEvents.Contains(e.childEvents.Id))
                {
                    var eventWithParentEntity = new EventWithParentEntity()
                    {
                        Event = e.childEvents,
                        Entity = e.child
                    };

                    result.Add(eventWithParentEntity);
                    processedEvents.Add(e.childEvents.Id);
                }
            }

            return result;
        }
    }
}
