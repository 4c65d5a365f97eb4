using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendaVia.Em2s;

namespace FendaVia.Influx.Hierarchies
{
	/// <summary>
	/// Represents the path to find an <see cref="HierarchyNodeView"/>.
	/// </summary>
	public sealed class HierarchyPath
	{
		/// <summary>
		/// Holds at least one node; the constructor rejects an empty list and null items.
		/// </summary>
		private readonly ReadOnlyCollection<HierarchyNodeView> hierarchyNodes;

		/// <summary>
		/// Initializes a new instance of the <see cref="HierarchyPath"/> class.
		/// </summary>
		/// <param name="hierarchyNodes">The <see cref="HierarchyNodeView"/> that represents the nodes path.</param>
		/// <exception cref="ArgumentNullException">The <paramref name="hierarchyNodes"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException">One item of the <paramref name="hierarchyNodes"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentOutOfRangeException">the <paramref name="hierarchyNodes"/> is empty.</exception>
		public HierarchyPath(IReadOnlyList<HierarchyNodeView> hierarchyNodes)
		{
			ValidationHelper.AllItemsAreNotNull(hierarchyNodes);
			ValidationHelper.IsGreaterThan(hierarchyNodes.Count, 0);

			this.hierarchyNodes = hierarchyNodes.ToReadOnlyCollection();
		}

		/// <summary>
		/// Gets the full name composed by names of <see cref="Nodes"/>, except the first one, separated by ' > '.
		/// </summary>
		public String FullName
		{
			// The first node is left out of the name. For example, nodes Root, Area, Site give
			// "Area > Site", and a path of one node gives an empty string.
			get { return String.Join(" > ", Nodes.Skip(1).Select(node => node.Name)); }
		}

		/// <summary>
		/// Gets the <see cref="HierarchyNodeView"/>s that define the hierarchy path.
		/// </summary>
		public ReadOnlyCollection<HierarchyNodeView> Nodes
		{
			get { return hierarchyNodes; }
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString()
		{
			return FullName;
		}
	}
}
