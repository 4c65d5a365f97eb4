using System;
using System.Collections.Generic;
using System.Linq;

using FendaVia.Em2s;

namespace FendaVia.Influx.Hierarchies
{
	/// <summary>
	/// Implementation of the <see cref="IHierarchyService"/> interface.
	/// </summary>
	public class HierarchyService : IHierarchyService
	{
		/// <summary>
		/// Keyed by hierarchy name with the default string comparer, so lookups are ordinal and
		/// case-sensitive.
		/// </summary>
		private readonly IDictionary<String, HierarchyEntry> hierarchies;
		private readonly IHierarchyRightsFilter hierarchyRightsFilter;

		/// <summary>
		/// Initializes a new instance of the <see cref="HierarchyService"/> class.
		/// </summary>
		/// <param name="serviceProvider">The service provider to use to initalize the new <see cref="HierarchyService"/>.</param>
		/// <exception cref="ArgumentNullException"><paramref name="serviceProvider"/> is <c>null</c>.</exception>
		/// <remarks>
		/// This class need the <see cref="IHierarchyRightsFilter"/> service if a hierarchy will be filtered.
		/// </remarks>
		public HierarchyService(Em2s.IServiceProvider serviceProvider)
		{
			hierarchies = new Dictionary<string, HierarchyEntry>();
			// May be null. Every rights-filtering method then falls back to returning nodes
			// unfiltered.
			hierarchyRightsFilter = serviceProvider.TryGetService<IHierarchyRightsFilter>();
		}

		/// <summary>
		/// Registers a new hierarchy.
		/// </summary>
		/// <param name="hierarchyName">The name identifier of the hierarchy to register.</param>
		/// <param name="builder">The <see cref="IHierarchyBuilder"/> to use to build the hierarchy.</param>
		/// <exception cref="ArgumentNullException">One of the given parameter is null.</exception>
		/// <exception cref="ArgumentException"><paramref name="hierarchyName"/> is an empty <see cref="string"/> or conained only whitespace.</exception>
		/// <exception cref="InvalidOperationException">A hierarchy has been already registered with the same name.</exception>
		public void RegisterHierarchy(String hierarchyName, IHierarchyBuilder builder)
		{
			ValidationHelper.IsNotNullOrWhiteSpace(hierarchyName);
			ValidationHelper.IsNotNull(builder);

			// Checked first so a duplicate name raises the localized InvalidOperationException
			// instead of the dictionary's own duplicate-key exception.
			if (IsRegistered(hierarchyName))
			{
				throw new InvalidOperationException(StringHelper.FormatCurrentUICulture(HierarchyResources.HierarchyAlreadyRegistered,hierarchyName)) ; 
			}

			hierarchies.Add(hierarchyName, new HierarchyEntry(builder));
		}

		/// <summary>
		/// Registers a new entry to an existing hierarchy.
		/// </summary>
		/// <param name="hierarchyName">The name identifier of the existing hierarchy.</param>
		/// <param name="builderExtender">The <see cref="IHierarchyBuilderExtender"/> to use to alter the hierarchy.</param>
		/// <exception cref="ArgumentNullException">One of the given parameter is null.</exception>
		/// <exception cref="ArgumentException"><paramref name="hierarchyName"/> is an empty <see cref="string"/> or conained only whitespace.</exception>
		/// <exception cref="InvalidOperationException"><paramref name="hierarchyName"/> is not a registered hierarchy.</exception>
		public void RegisterHierarchyExtender(String hierarchyName, IHierarchyBuilderExtender builderExtender)
		{
			ValidationHelper.IsNotNullOrWhiteSpace(hierarchyName);
			ValidationHelper.IsNotNull(builderExtender);

			// Throws if the hierarchy is not registered yet, so the hierarchy must be registered
			// before its extenders. Build applies extenders only once, so an extender added after
			// the first build never takes effect.
			var entry = GetHierarchyEntry(hierarchyName);
			entry.AddExtender(builderExtender);
		}

		/// <summary>
		/// Determines whether the specified hierarchy is registered in the service.
		/// </summary>
		/// <param name="hierarchyName">The name identifier of the hierarchy tested.</param>
		/// <returns>
		/// <c>true</c> if the specified hierarchy is registered; otherwise <c>false</c>.
		/// </returns>
		/// <exception cref="ArgumentNullException"><paramref name="hierarchyName"/> is <c>null</c>.</exception>
		public bool IsRegistered(String hierarchyName)
		{
			// Only null is rejected here. An empty or whitespace name simply returns false.
			ValidationHelper.IsNotNull(hierarchyName);
			if (hierarchies.ContainsKey(hierarchyName))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gets all the <see cref="HierarchyNodeView"/> of the hierarchy .
		/// </summary>
		/// <param name="hierarchyName">The name identifier of the hierarchy.</param>
		/// <returns>All <see cref="HierarchyNodeView"/> of the hierarchy.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="hierarchyName"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="hierarchyName"/> is an empty <see cref="string"/> or conained only whitespace.</exception>
		/// <exception cref="InvalidOperationException"><paramref name="hierarchyName"/> is not a registered hierarchy.</exception>
		/// <exception cref="ApplicationException">Two <see cref="EntityBase"/> in this hierarchy are using the same mnemonic.</exception>
		public IReadOnlyList<HierarchyNodeView> GetAllNodes(String hierarchyName)
		{
			ValidationHelper.IsNotNullOrWhiteSpace(hierarchyName);

			// The first call on a hierarchy triggers its lazy build.
			return GetHierarchyEntry(hierarchyName).ViewRootNodes.RecursiveSelect(n => n.Children).ToList();
		}

		/// <summary>
		/// Gets the <see cref="HierarchyNodeView"/> in the specified hierarchy by using its identifier.
		/// </summary>
		/// <param name="hierarchyName">The identifier of the hierarchy.</param>
		/// <param name="id">The identifier of the <see cref="HierarchyNodeView"/> to find.</param>
		/// <returns>The <see cref="HierarchyNodeView"/> if it has been found in the specified hierarchy; otherwise <c>null</c>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="hierarchyName"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="hierarchyName"/> is an empty <see cref="string"/> or conained only whitespace.</exception>
		/// <exception cref="InvalidOperationException"><paramref name="hierarchyName"/> is not a registered hierarchy.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="id"/> is an invalid guid or an empty guid.</exception>
		public virtual HierarchyNodeView GetNode(String hierarchyName, Guid id )
		{
			ValidationHelper.IsNotNullOrWhiteSpace(hierarchyName);
			ValidationHelper.IsValidId(id);

			// Searches root subtrees in root order and returns the first match, or null when no
			// node has this id.
			return GetHierarchyEntry(hierarchyName).FirstOrDefault(n => n.Id == id);
		}

		/// <summary>
		/// Gets the <see cref="HierarchyNodeView"/> that have no parent in the specified hierarchy.
		/// </summary>
		/// <param name="hierarchyName">The identifier of the hierarchy.</param>
		/// <returns>
		/// The collection of <see cref="HierarchyNodeView"/> that have no parent.
		/// </returns>
		public IEnumerable<HierarchyNodeView> GetRootNodes(String hierarchyName)
		{
			ValidationHelper.IsNotNullOrWhiteSpace(hierarchyName);

			return GetHierarchyEntry(hierarchyName).ViewRootNodes;
		}

		/// <summary>
		/// Gets the first descendant <see cref="HierarchyNode"/> of entity identified by <paramref name="entityId"/> in the <see cref="StandardHierarchies.Default"/>.
		/// </summary>
		/// <typeparam name="TEntity">Type of the entities to return.</typeparam>
		/// <param name="entityId">The identifier of the entity use to define the parent node.</param>
		/// <returns>A collection of descendant nodes.</returns>
		/// <exception cref="ArgumentException">
		/// <para>
		/// <paramref name="entityId"/> is not a valid id (<see cref="ValidationHelper.IsValidId"/>).
		/// </para>
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <para>
		/// No entities was found with <paramref name="entityId"/>.
		/// </para>
		/// </exception>
		public IEnumerable<TEntity> GetFirstDescendantUsingDefaultHierarchyAndRightsFilter<TEntity>(Guid? entityId)
			where TEntity : EntityBase
		{
			// Finds the shallowest level below the entity that holds any TEntity. It returns the
			// rights-filtered entities of that level, searching depth-first and stopping at the
			// first non-empty result.
			var nodes = this.GetChildren(StandardHierarchies.Default, entityId);
			var filteredNodes = hierarchyRightsFilter == null ? nodes : hierarchyRightsFilter.Filter(nodes);
			// The presence test uses the unfiltered nodes, while the returned entities come from
			// the filtered set.
			if (nodes.Any(e => e.Entity != null && e.Entity is TEntity))
			{
				return filteredNodes.Where(e => e.Entity != null).Select(e => e.Entity).OfType<TEntity>();
			}
			// The descent walks every child, whether or not the rights filter would keep it.
			foreach (var node in nodes)
			{
				// ToList forces the deferred query so its count can be tested before returning.
				var descendants = GetFirstDescendantUsingDefaultHierarchyAndRightsFilter<TEntity>(node.Id).ToList();
				if (descendants.Count > 0)
				{
					return descendants;
				}
			}
			// No TEntity anywhere below the entity gives an empty list rather than null.
			return new List<TEntity>();
		}

		/// <summary>
		/// Gets all child <see cref="HierarchyNodeView"/> for the specified node.
		/// </summary>
		/// <param name="hierarchyName">The identifier of the hierarchy.</param>
		/// <param name="parentId">The identifier of the <see cref="HierarchyNodeView"/> to select children.</param>
		/// <returns>
		/// The collection of <see cref="HierarchyNodeView"/> that represents the children of the specified node.
		/// </returns>
		/// <exception cref="ArgumentNullException"><paramref name="hierarchyName"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException"><paramref name="hierarchyName"/> is an empty <see cref="string"/> or conained only whitespace.</exception>
		/// <exception cref="InvalidOperationException"><paramref name="hierarchyName"/> is not a registered hierarchy.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="parentId"/> is an invalid guid or an empty guid.</exception>
		public IReadOnlyList<HierarchyNodeView> GetChildrenUsingAccessRights(String hierarchyName, Guid? parentId)
		{
			if (parentId.HasValue)
			{
				var parent = GetNode(hierarchyName, parentId.Value);

				// An unknown id (GetNode returns null) and a node without children both give an
				// empty list instead of an exception.
				if (parent?.Children == null)
				{
					return new List<HierarchyNodeView>();
				}

				if (hierarchyRightsFilter != null)
				{
					return hierarchyRightsFilter.Filter(parent.Children).ToList();
				}
				return parent.Children.ToList();
			}

			// A null parentId means the caller wants the root nodes.
			var roots = GetRootNodes(hierarchyName);
			if (hierarchyRightsFilter != null)
			{
				return hierarchyRightsFilter.Filter(roots).ToList();
			}
			return roots.ToList();
		}

		/// <summary>
		/// Gets the hierarchy entry associated to the specified hierarchy name.
		/// </summary>
		/// <param name="hierarchyName">The hierarchy name.</param>
		/// <returns>The hierarchy entry.</returns>
		/// <exception cref="InvalidOperationException">
		/// <para><paramref name="hierarchyName"/> is not a registered hierarchy.</para>
		/// </exception>
		private HierarchyEntry GetHierarchyEntry(String hierarchyName)
		{
			HierarchyEntry hierarchy;

			// Unregistered names raise InvalidOperationException, not KeyNotFoundException.
			if (hierarchies.TryGetValue(hierarchyName, out hierarchy) == false)
			{
				throw new InvalidOperationException(StringHelper.FormatCurrentCulture(HierarchyResources.HierarchyNotRegistered, hierarchyName));
			}

			return hierarchy;
		}

		/// <summary>
		/// Wrap a builder and builds it on demand to have the lazy building capability.
		/// </summary>
		private sealed class HierarchyEntry
		{
			private readonly IHierarchyBuilder builder;
			private readonly List<IHierarchyBuilderExtender> extenders = new List<IHierarchyBuilderExtender>();

			/// <summary>
			/// Stays null until a build completes, and serves as the built flag.
			/// </summary>
			private Hierarchy hierarchy;
			private HierarchyNodeView[] viewRootNodes;

			/// <summary>
			/// Initializes a new instance of the <see cref="HierarchyEntry"/> class.
			/// </summary>
			/// <param name="builder">The builder to use to build the hierarchy tree.</param>
			/// <exception cref="ArgumentNullException"><paramref name="builder"/> is <c>null</c>.</exception>
			public HierarchyEntry(IHierarchyBuilder builder)
			{
				ValidationHelper.IsNotNull(builder);

				this.builder = builder;
			}

			/// <summary>
			/// Gets the hierarchy.
			/// </summary>
			public Hierarchy Hierarchy
			{
				get
				{
					Build();

					return hierarchy;
				}
			}

			/// <summary>
			/// Gets the view root nodes.
			/// </summary>
			public HierarchyNodeView[] ViewRootNodes
			{
				get
				{
					Build();

					return viewRootNodes;
				}
			}

			/// <summary>
			/// Adds an extender to alter the built hierarchy.
			/// </summary>
			/// <param name="builderExtender">The hierarchy builder extender.</param>
			public void AddExtender(IHierarchyBuilderExtender builderExtender)
			{
				extenders.Add(builderExtender);
			}

			/// <summary>
			/// Finds the first <see cref="HierarchyNodeView"/> that meet the specified <paramref name="predicate"/>.
			/// </summary>
			/// <param name="predicate">The predicate to use to match <see cref="HierarchyNodeView"/>.</param>
			/// <returns>The first <see cref="HierarchyNodeView"/> that meet the specified <paramref name="predicate"/> or null if none.</returns>
			public HierarchyNodeView FirstOrDefault(Func<HierarchyNodeView, bool> predicate)
			{
				ValidationHelper.IsNotNull(predicate);

				Build();

				foreach (var viewRoot in this.viewRootNodes)
				{
					var node = viewRoot.FirstOrDefault(predicate);
					if (node != null)
					{
						return node;
					}
				}

				return null;
			}

			/// <summary>
			/// Ensures that hierarchy has been built.
			/// </summary>
			private void Build()
			{
				if (this.hierarchy == null)
				{
					// The builder runs only here, and at most once per successful build.
					var h = new Hierarchy(builder.Build().ToArray());
					// Extenders run in registration order on the built hierarchy before views are
					// created, so their changes show in the views.
					extenders.ForEach(e => e.Extend(h));

					// One map is shared across all roots, so a node reachable from several parents
					// or roots gets a single view instance.
					var visited = new Dictionary<Guid, HierarchyNodeView>();
					var viewRootNodes = h.RootNodes.Select(n => CreateFrom(n, visited)).ToArray();

					// Both fields are set only after the whole build succeeds. If the builder or
					// an extender throws, the hierarchy stays null and the next access tries
					// again.
					this.hierarchy = h;
					this.viewRootNodes = viewRootNodes;
				}
			}

			/// <summary>
			/// Creates the hierarchy view from node entry.
			/// </summary>
			/// <param name="node">The node entry.</param>
			/// <param name="visited">The visited node.</param>
			private HierarchyNodeView CreateFrom(HierarchyNode node, Dictionary<Guid, HierarchyNodeView> visited)
			{
				HierarchyNodeView viewNode = null;
				// A node id seen before returns the view already created for it.
				if (visited.TryGetValue(node.Id, out viewNode))
				{
					return viewNode;
				}

				// Children are built first because the view receives its child list at
				// construction.
				List<HierarchyNodeView> children = new List<HierarchyNodeView>();
				foreach (var hierarchyChild in node.Children)
				{
					children.Add(CreateFrom(hierarchyChild, visited));
				}

				viewNode = new HierarchyNodeView(node, children);
				// Recorded only after its subtree is complete.
				visited.Add(node.Id, viewNode);

				return viewNode;
			}
		}
	}
}
