/*
 * Filters a hierarchy tree down to the parts the current user may see. Administrators get the tree
 * unchanged. For other users, GetUserAuthorizedIds turns the user's profile node ids into a list
 * that also holds descendant entity ids from the navigation hierarchy. Filter then walks the given
 * tree breadth-first and keeps the highest nodes whose ancestor list touches that list. Async user
 * and authorization calls are run synchronously.
 */
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Hierarchy;
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;

namespace FendaVia.Influx.Hierarchies
{
	/// <summary>Hierarchies filtered by user access</summary>
    public class UDHierarchyView : IHierarchyView
    {
	    /// <summary>Current URS authorization checker</summary>
        private readonly IAuthorizationChecker authorizationChecker;
	    /// <summary>Application hierarchy service</summary>
        private readonly FendaVia.Em2s.Hierarchies.IHierarchyService hierarchyService;
	    /// <summary>Current URS user management service</summary>
        private readonly IUserManagementService userManagementService;

		/// <summary>.ctor</summary>
		/// <param name="hierarchyView">Inner IHierarchyView</param>
		/// <param name="authorizationChecker">AuthorizationChecker in URS</param>
		/// <param name="hierarchyService">Hierarchy service in URS</param>
		/// <param name="userManagementService">UserManagement service in URS</param>
        public UDHierarchyView(IHierarchyView hierarchyView, IAuthorizationChecker authorizationChecker, FendaVia.Em2s.Hierarchies.IHierarchyService hierarchyService, IUserManagementService userManagementService)
        {
            this.authorizationChecker = authorizationChecker;
            this.hierarchyService = hierarchyService;
            this.userManagementService = userManagementService;
        }

		/// <summary>Filter hierarchy NodeView with user authorization.</summary>
		/// <param name="root">NodeView</param>
		/// <returns>A NodeView filter with user authorization.</returns>
		public FendaVia.Em2s.Hierarchies.HierarchyNodeView Filter(FendaVia.Em2s.Hierarchies.HierarchyNodeView root)
		{
			if (AsyncHelper.RunSynchronously(() => authorizationChecker.IsCurrentUserAdmin()))
			{
				return root;
			}

			var visibleNodesForUser = GetUserAuthorizedIds();
			var nodesToFilter = new Queue<FendaVia.Em2s.Hierarchies.HierarchyNodeView>();

			// The walk starts at root's children, so root itself is never kept as a match; a leaf
			// root is tested on its own.
			if (root.HasChildren)
			{
				root.Children.ForEach(n => nodesToFilter.Enqueue(n));
			}
			else
			{
				nodesToFilter.Enqueue(root);
			}

			var notAuthorizedNodes = new List<FendaVia.Em2s.Hierarchies.HierarchyNodeView>();
			var authorizedNodes = new List<FendaVia.Em2s.Hierarchies.HierarchyNodeView>();

			while (nodesToFilter.Count > 0)
			{
				var currentNode = nodesToFilter.Dequeue();

				// An accessible node is kept whole and its children are not queued, while an
				// inaccessible node is replaced by its children. Example: root has children A
				// (accessible) and B (not), and B has an accessible child B1; this yields A, then
				// B1.
				if (UserHasAccessToNode(currentNode, visibleNodesForUser))
				{
					authorizedNodes.Add(currentNode);
				}
				else if (currentNode.HasChildren)
				{
					currentNode.Children.ForEach(c => nodesToFilter.Enqueue(c));
				}
			}

			// Remove the geographic, system and models nodes only when the NodeView belongs to the WorkspaceHierarchy.
			if (root.Hierarchy.Name == DefaultHierarchyDefinitions.WorkspaceHierarchy.Name)
			{
				foreach (var authorizedNode in authorizedNodes)
				{
					if (authorizedNode.HasChildren)
					{
						// Only the direct children of each kept node are checked against the
						// special ids, and the kept node is rebuilt as a new view rather than
						// changed.
						var childrenNodesNotSpecialAndNotContainer = authorizedNode.Children.Where(x => x.Id != StandardNodes.GeographicNodeId && x.Id != StandardNodes.SystemNodeId && x.Id != StandardNodes.ModelsNodeId).ToList();
						notAuthorizedNodes.Add(new FendaVia.Em2s.Hierarchies.HierarchyNodeView(authorizedNode.Node, childrenNodesNotSpecialAndNotContainer));
					}
					else
					{
						notAuthorizedNodes.Add(authorizedNode);
					}
				}
			}
			else
			{
				notAuthorizedNodes.AddRange(authorizedNodes);
			}

			// No match returns null. A single match becomes the new root with its children copied.
			// Several matches are placed under root's node, so the example above returns root with
			// children A and B1.
			switch (notAuthorizedNodes.Count)
			{
				case 0:
					return null;
				case 1:
					return new FendaVia.Em2s.Hierarchies.HierarchyNodeView(notAuthorizedNodes[0].Node, notAuthorizedNodes[0].Children.ToList());
				default:
					return new FendaVia.Em2s.Hierarchies.HierarchyNodeView(root.Node, notAuthorizedNodes);
			}
		}

		/// <summary>Get user authorized Ids</summary>
		/// <returns>Return user authorized Ids as guid list with all the descendants.</returns>
		public List<Guid> GetUserAuthorizedIds()
        {
            var currentUser = AsyncHelper.RunSynchronously(() => userManagementService.GetCurrentUserAsync());
            // A null Profiles collection gives no visible ids, so a non-administrator with no
            // profiles matches nothing and Filter returns null.
            var visibleNodesForUser = currentUser.Profiles?
                .Select(p => p.NodeId)
                .ToArray() ?? Array.Empty<Guid>();

            var footprintHierarchyDefinition = hierarchyService.GetDefinition(DefaultHierarchyDefinitions.NavigationHierarchy);
            var rootNode = hierarchyService.GetRootNode(footprintHierarchyDefinition);

            // Each profile id is followed by its descendant entity ids from the navigation
            // hierarchy, whatever hierarchy Filter later receives. An id not found there is kept
            // alone. Overlapping profiles can add the same id more than once.
            var visibleNodesForUserWithDescendants = visibleNodesForUser
                .SelectMany(authorizedEntityId =>
                {
                    var authorizedNode = rootNode.Find(authorizedEntityId);
                    var descendantsIds = authorizedNode != null ? GetDescendantsEntities(authorizedNode).Select(e => e.Id) : null;

                    if (descendantsIds == null) return authorizedEntityId.AsEnumerable();

                    return descendantsIds.Prepend(authorizedEntityId);
                })
                .ToList();

            return visibleNodesForUserWithDescendants;
        }

		/// <summary>Get recursively children entities.</summary>
		/// <param name="nodeView">NodeView</param>
		/// <returns>Get recursively children entities.</returns>
		public IReadOnlyList<EntityBase> GetDescendantsEntities(FendaVia.Em2s.Hierarchies.HierarchyNodeView nodeView)
        {
            if (nodeView == null)
            {
                return Array.Empty<EntityBase>();
            }

            // The node itself is excluded, which is why the caller prepends the profile id. Only
            // descendant views whose node is an EntityHierarchyNode with a non-null Entity
            // contribute, and Distinct drops repeated entities.
            var descendantsEntities = nodeView.Children.RecursiveSelect(n => n.Children)
                .Where(n => n.Node is FendaVia.Em2s.Hierarchies.EntityHierarchyNode entityNode && entityNode.Entity != null)
                .Select(n => ((FendaVia.Em2s.Hierarchies.EntityHierarchyNode)n.Node).Entity)
                .Distinct()
                .ToArray();

            return descendantsEntities;
        }

        private bool UserHasAccessToNode(FendaVia.Em2s.Hierarchies.HierarchyNodeView nodeView, List<Guid> visibleNodesForUser)
        {
            var listNodeSelf = nodeView.GetAncestors().Nodes;
            // Access holds when any node in the view's ancestor list appears among the visible
            // ids.
            var isCollectionOrSubCollection = listNodeSelf.Any(n => visibleNodesForUser.Contains(n.Id));
            return isCollectionOrSubCollection;
        }
    }
}
