// Stand-in for the Em2s platform's workspace hierarchy nodes (Lordetro.Em2s.Application.Hierarchy) and
// the data source a node model carries to the client (...Web.API.Abstractions.Hierarchy).
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using Lordetro.Em2s.Application.TimeSeries;

namespace Lordetro.Em2s.Application.Hierarchy
{
    /// <summary>An entity node of the workspace hierarchy, with the data source that shows its data.</summary>
    public partial class WorkspaceEntityHierarchyNode : EntityHierarchyNode
    {
        public WorkspaceEntityHierarchyNode(EntityBase entity, DataSource dataSource)
            : this(entity, Enumerable.Empty<HierarchyNode>(), dataSource)
        {
        }

        public WorkspaceEntityHierarchyNode(EntityBase entity, IEnumerable<HierarchyNode> children, DataSource dataSource)
            : base(entity, children ?? Enumerable.Empty<HierarchyNode>(), null)
        {
            DataSource = dataSource;
        }

        /// <param name="name">The node's name (the entity's name when null).</param>
        public WorkspaceEntityHierarchyNode(EntityBase entity, IEnumerable<HierarchyNode> children, LocalizableString name)
            : base(entity, children ?? Enumerable.Empty<HierarchyNode>(), name)
        {
        }

        /// <summary>The source of the node's data (null when the node shows none).</summary>
        public DataSource DataSource { get; }
    }
}

namespace Lordetro.Em2s.Application.Web.API.Abstractions.Hierarchy
{
    public partial class HierarchyNodeModel
    {
        /// <summary>The source of the node's data, when it shows data.</summary>
        public DataSource DataSource { get; set; }
    }
}
