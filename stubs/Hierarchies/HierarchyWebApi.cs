// Stand-in for the Em2s platform's hierarchy web API (Lordetro.Em2s.Application.Web.API.Hierarchy and
// ...Web.API.Abstractions.Hierarchy): the node filters and translators registered for a hierarchy
// turn its nodes into the models sent to the client, with tags and attributes.
using FendaVia.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Web.API.Abstractions.Hierarchy;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Web.API.Abstractions.Hierarchy
{
    /// <summary>Attributes of a node sent to the client, by name.</summary>
    public partial class HierarchyNodeAttributes : Dictionary<string, object>
    {
        public HierarchyNodeAttributes()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>Sets the attribute (replacing a previous value).</summary>
        public HierarchyNodeAttributes AddAttribute(string name, object value)
        {
            ArgumentException.ThrowIfNullOrEmpty(name);
            this[name] = value;
            return this;
        }
    }

    /// <summary>A node of a hierarchy as sent to the client.</summary>
    public partial class HierarchyNodeModel
    {
        public HierarchyNodeModel(HierarchyNode node)
        {
            ArgumentNullException.ThrowIfNull(node);
            Id = node.Id;
            Name = node.Name?.Value;
            Type = node.GetType().Name;
            HasChildren = node.HasChildren;
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string Path { get; set; }

        public string IconCssClass { get; set; }

        public bool HasChildren { get; set; }

        public HashSet<string> Tags { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public HierarchyNodeAttributes Attributes { get; } = new HierarchyNodeAttributes();

        public HierarchyNodeModel SetType(string type)
        {
            Type = type;
            return this;
        }
    }

    public partial interface IHierarchyNodeTranslationContext
    {
        IHierarchyService HierarchyService { get; }

        HierarchyNodeView NodeView { get; }
    }
}

namespace Lordetro.Em2s.Application.Web.API
{
    public static partial class HierarchyNodeTagsExtensions
    {
        /// <summary>Tags a time series node whose data may be administrated: edited and validated, and
        /// for a sourced series acquired again, for a sourced or computed one deleted.</summary>
        public static ICollection<string> AllowTimeSeriesDataAdministration(this ICollection<string> tags,
            bool allowDataEditionAndValidation = false, bool isSourced = false, bool isComputed = false)
        {
            ArgumentNullException.ThrowIfNull(tags);
            AddOnce(tags, "AllowDataAdministration");
            if (allowDataEditionAndValidation)
            {
                AddOnce(tags, "AllowDataEditionAndValidation");
            }
            if (isSourced)
            {
                AddOnce(tags, "CanAcquireData");
            }
            if (isSourced || isComputed)
            {
                AddOnce(tags, "CanDeleteData");
            }
            return tags;
        }

        private static void AddOnce(ICollection<string> tags, string tag)
        {
            if (!tags.Contains(tag))
            {
                tags.Add(tag);
            }
        }
    }
}

namespace Lordetro.Em2s.Application.Web.API.Hierarchy
{
    /// <summary>What a node filter is given: the node's tags and attributes to enrich.</summary>
    public partial interface IHierarchyNodeEnrichContext
    {
        HierarchyNodeView NodeView { get; }

        ICollection<string> Tags { get; }

        HierarchyNodeAttributes Attributes { get; }
    }

    public partial class HierarchyNodeEnrichContext : IHierarchyNodeEnrichContext
    {
        public HierarchyNodeEnrichContext(HierarchyNodeView nodeView, ICollection<string> tags, HierarchyNodeAttributes attributes)
        {
            NodeView = nodeView;
            Tags = tags;
            Attributes = attributes;
        }

        public HierarchyNodeView NodeView { get; }

        public ICollection<string> Tags { get; }

        public HierarchyNodeAttributes Attributes { get; }
    }

    public partial interface IHierarchyNodeFilter
    {
        void EnrichNode(HierarchyNode node, IHierarchyNodeEnrichContext context);
    }

    /// <summary>Enriches the nodes of one type.</summary>
    public abstract partial class HierarchyNodeFilter<TNode> : IHierarchyNodeFilter
        where TNode : HierarchyNode
    {
        public void EnrichNode(HierarchyNode node, IHierarchyNodeEnrichContext context)
        {
            if (node is TNode typedNode)
            {
                OnEnrichNode(typedNode, context);
            }
        }

        protected virtual void OnEnrichNode(TNode node, IHierarchyNodeEnrichContext context)
        {
        }
    }

    public partial interface IHierarchyNodeTranslator
    {
        /// <summary>The model of the node, or null when the translator does not handle it.</summary>
        HierarchyNodeModel Translate(HierarchyNode node, IHierarchyNodeTranslationContext context);
    }

    /// <summary>Makes the model of the nodes of one type.</summary>
    public abstract partial class HierarchyNodeTranslator<TNode> : IHierarchyNodeTranslator
        where TNode : HierarchyNode
    {
        public HierarchyNodeModel Translate(HierarchyNode node, IHierarchyNodeTranslationContext context)
        {
            return node is TNode typedNode ? OnTranslate(typedNode, context) : null;
        }

        protected abstract HierarchyNodeModel OnTranslate(TNode node, IHierarchyNodeTranslationContext context);
    }

    public partial class HierarchyNodeTranslationContext : IHierarchyNodeTranslationContext
    {
        public HierarchyNodeTranslationContext(IHierarchyService hierarchyService, HierarchyNodeView nodeView)
        {
            HierarchyService = hierarchyService;
            NodeView = nodeView;
        }

        public IHierarchyService HierarchyService { get; }

        public HierarchyNodeView NodeView { get; }
    }

    public sealed class HierarchyNodeFilterRegistration
    {
        public HierarchyNodeFilterRegistration(string hierarchyName, Type filterType)
        {
            HierarchyName = hierarchyName;
            FilterType = filterType;
        }

        public string HierarchyName { get; }

        public Type FilterType { get; }
    }

    public sealed class HierarchyNodeTranslatorRegistration
    {
        public HierarchyNodeTranslatorRegistration(string hierarchyName, Type nodeType, Type translatorType)
        {
            HierarchyName = hierarchyName;
            NodeType = nodeType;
            TranslatorType = translatorType;
        }

        public string HierarchyName { get; }

        public Type NodeType { get; }

        public Type TranslatorType { get; }
    }

    /// <summary>The node filters and translators registered for each hierarchy (at initialization or run time).</summary>
    public partial class HierarchyNodeProcessingRegistry
    {
        private readonly object sync = new object();
        private readonly List<HierarchyNodeFilterRegistration> filters = new List<HierarchyNodeFilterRegistration>();
        private readonly List<HierarchyNodeTranslatorRegistration> translators = new List<HierarchyNodeTranslatorRegistration>();

        public void AddFilter(string hierarchyName, Type filterType)
        {
            ArgumentException.ThrowIfNullOrEmpty(hierarchyName);
            lock (sync)
            {
                if (!filters.Any(f => f.FilterType == filterType && string.Equals(f.HierarchyName, hierarchyName, StringComparison.OrdinalIgnoreCase)))
                {
                    filters.Add(new HierarchyNodeFilterRegistration(hierarchyName, filterType));
                }
            }
        }

        public void AddTranslator(string hierarchyName, Type nodeType, Type translatorType)
        {
            ArgumentException.ThrowIfNullOrEmpty(hierarchyName);
            lock (sync)
            {
                translators.Add(new HierarchyNodeTranslatorRegistration(hierarchyName, nodeType, translatorType));
            }
        }

        public IReadOnlyList<HierarchyNodeFilterRegistration> GetFilters(string hierarchyName)
        {
            lock (sync)
            {
                return filters.Where(f => string.Equals(f.HierarchyName, hierarchyName, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        public IReadOnlyList<HierarchyNodeTranslatorRegistration> GetTranslators(string hierarchyName)
        {
            lock (sync)
            {
                return translators.Where(t => string.Equals(t.HierarchyName, hierarchyName, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }
    }

    /// <summary>Makes the client models of the nodes of a hierarchy: the translator registered for the
    /// node's type (or a plain model), then every filter registered for the hierarchy.</summary>
    public partial class HierarchyNodeModelFactory
    {
        private readonly HierarchyNodeProcessingRegistry registry;
        private readonly IHierarchyService hierarchyService;
        private readonly System.IServiceProvider serviceProvider;

        public HierarchyNodeModelFactory(HierarchyNodeProcessingRegistry registry, IHierarchyService hierarchyService, System.IServiceProvider serviceProvider)
        {
            this.registry = registry;
            this.hierarchyService = hierarchyService;
            this.serviceProvider = serviceProvider;
        }

        public HierarchyNodeModel CreateModel(HierarchyNodeView nodeView)
        {
            ArgumentNullException.ThrowIfNull(nodeView);
            string hierarchyName = nodeView.Hierarchy?.Name;
            HierarchyNode node = nodeView.Node;

            HierarchyNodeModel model = null;
            if (hierarchyName != null)
            {
                var translationContext = new HierarchyNodeTranslationContext(hierarchyService, nodeView);
                foreach (HierarchyNodeTranslatorRegistration registration in registry.GetTranslators(hierarchyName)
                             .Where(r => r.NodeType.IsInstanceOfType(node)))
                {
                    var translator = (IHierarchyNodeTranslator)Resolve(registration.TranslatorType);
                    model = translator.Translate(node, translationContext);
                    if (model != null)
                    {
                        break;
                    }
                }
            }
            model ??= new HierarchyNodeModel(node)
            {
                Path = string.Join(HierarchyPath.Separator, nodeView.GetAncestors().Nodes
                    .Where(n => n.Node is not VirtualRootHierarchyNode).Select(n => n.Name.Value)),
            };
            model.HasChildren = nodeView.HasChildren;

            if (hierarchyName != null)
            {
                var enrichContext = new HierarchyNodeEnrichContext(nodeView, model.Tags, model.Attributes);
                foreach (HierarchyNodeFilterRegistration registration in registry.GetFilters(hierarchyName))
                {
                    ((IHierarchyNodeFilter)Resolve(registration.FilterType)).EnrichNode(node, enrichContext);
                }
            }
            return model;
        }

        private object Resolve(Type type) =>
            serviceProvider.GetService(type) ?? ActivatorUtilities.CreateInstance(serviceProvider, type);
    }
}
