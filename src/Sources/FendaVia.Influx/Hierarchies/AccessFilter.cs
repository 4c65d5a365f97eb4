/*
 * Narrows a set of hierarchy nodes to those the current user may see. Admins and holders of the
 * platform manager role get the nodes unchanged. For anyone else, the node ids from the user's
 * profiles are extended with each root node that has itself or an ancestor among them. The tree is
 * then flattened and only nodes with an allowed id are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Application.Authorization;

namespace FendaVia.Influx.Hierarchies
{
    /// <summary>
    /// Filters the root hierarchies nodes depending on the user rights
    /// </summary>
    public class AccessFilter : IHierarchyRightsFilter
    {
        private readonly IAuthorizationChecker authorizationChecker;
        private readonly IUserManagementService userManagementService;
        private readonly IExecutionEntityStore entityStore;

        public AccessFilter(IExecutionEntityStore entityStore, 
                            IAuthorizationChecker authorizationChecker,
                            IUserManagementService userManagementService)
        {
            this.authorizationChecker = authorizationChecker;
            this.userManagementService = userManagementService;
            this.entityStore = entityStore;
        }


        public IEnumerable<HierarchyNodeView> Filter(IEnumerable<HierarchyNodeView> rootNodes)
        {
            // The async authorization calls are blocked on synchronously because Filter itself is
            // synchronous.
            if (   authorizationChecker.IsCurrentUserAdmin().ConfigureAwait(false).GetAwaiter().GetResult()
                || authorizationChecker.HasRole(PlatformRoles.GestionnaireAquadvancedEnergieEau).ConfigureAwait(false).GetAwaiter().GetResult())
            {
                return rootNodes;
            }

            var user = userManagementService.GetCurrentUserAsync().ConfigureAwait(false).GetAwaiter().GetResult();

            // A non-privileged user without profiles is rejected with NotSupportedException
            // instead of being given an empty result.
            if (user.Profiles == null)
            {
                throw new NotSupportedException($"User {user.UserName} doesn't have any profile.");
            }

            //hierarchyNodeId that the user is authorized to see
            var accessibleNodeIds = user.Profiles.Select(x => x.NodeId).ToList();

            foreach (var rootNode in rootNodes)
            {
                //If we are an accessible node throw out he entityhierarchy and include it's parents and our selves
                var item = entityStore.GetEntityIfExists(rootNode.Id);
                // Root nodes with no matching entity in the store are skipped, so they are kept
                // only if their own id is already in the profiles.
                if (item != null)
                {
                    var possibleNodes = new List<FendaVia.Em2s.EntityBase>() { item };
                    possibleNodes.AddRange(entityStore.GetAllParents(item));

                    // A root is added when any profile grants it or one of its ancestors; a root
                    // already listed may be added again.
                    if (possibleNodes.Any(parent => accessibleNodeIds.Contains(parent.Id)))
                        accessibleNodeIds.Add(rootNode.Id);
                }
            }

            // The join yields a node once per matching id, so a duplicated id gives duplicate
            // nodes and Distinct removes them; children are kept only when their own id is
            // allowed.
            return rootNodes
                       .RecursiveSelect(e => e.Children)
                            .Join(accessibleNodeIds, node => node.Id, entityId => entityId, (node, role) => node)
                        .ToArray()
                                .Distinct();
            
        }
    }

}
