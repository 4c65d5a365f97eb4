// Stand-in for the Em2s platform's hierarchy feature (Lordetro.Em2s.Application.Hierarchy): the named
// hierarchy builders, node filters and node translators a module registers go into the service
// collection, where the hierarchy service and the node model factory find them.
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Web.API.Hierarchy;
using Lordetro.Em2s.Configuration.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Application.Hierarchy
{
    /// <summary>The hierarchies the platform knows by default.</summary>
    public static partial class DefaultHierarchyDefinitions
    {
        public static readonly HierarchyDefinition WorkspaceHierarchy = new HierarchyDefinition("Workspace");

        public static readonly HierarchyDefinition NavigationHierarchy = new HierarchyDefinition("Navigation");
    }

    public partial class Em2sHierarchyFeatureOptions
    {
        public Em2sHierarchyFeatureOptions(IServiceCollection services, HierarchyNodeProcessingRegistry registry)
        {
            Services = services;
            Registry = registry;
        }

        public IServiceCollection Services { get; }

        public HierarchyNodeProcessingRegistry Registry { get; }

        public Em2sHierarchyFeatureOptions RegisterNamedHierarchyBuilder<TBuilder>()
            where TBuilder : class, INamedHierarchyBuilder
        {
            Services.TryAddTransient<TBuilder>();
            Services.AddSingleton(new NamedHierarchyBuilderRegistration(typeof(TBuilder)));
            return this;
        }

        public Em2sHierarchyFeatureOptions RegisterHierarchyNodeFilter<TFilter>(string hierarchyName)
            where TFilter : class, IHierarchyNodeFilter
        {
            Services.TryAddTransient<TFilter>();
            Registry.AddFilter(hierarchyName, typeof(TFilter));
            return this;
        }

        public Em2sHierarchyFeatureOptions RegisterHierarchyNodeTranslator<TNode, TTranslator>(string hierarchyName)
            where TNode : HierarchyNode
            where TTranslator : class, IHierarchyNodeTranslator
        {
            Services.TryAddTransient<TTranslator>();
            Registry.AddTranslator(hierarchyName, typeof(TNode), typeof(TTranslator));
            return this;
        }
    }

    public static class HierarchyFeatureExtensions
    {
        public static Em2sFeatures Hierarchy(this Em2sFeatures features, Action<Em2sHierarchyFeatureOptions> configure)
        {
            ArgumentNullException.ThrowIfNull(features);
            HierarchyNodeProcessingRegistry registry = features.Services.AddEm2sHierarchies();
            configure?.Invoke(new Em2sHierarchyFeatureOptions(features.Services, registry));
            return features;
        }

        /// <summary>Registers the hierarchy services (once) and returns the registry of node filters and translators.</summary>
        public static HierarchyNodeProcessingRegistry AddEm2sHierarchies(this IServiceCollection services)
        {
            var registry = services
                .Where(d => d.ServiceType == typeof(HierarchyNodeProcessingRegistry))
                .Select(d => d.ImplementationInstance)
                .OfType<HierarchyNodeProcessingRegistry>()
                .FirstOrDefault();
            if (registry == null)
            {
                registry = new HierarchyNodeProcessingRegistry();
                services.AddSingleton(registry);
            }
            services.TryAddSingleton<IHierarchyService, HierarchyService>();
            services.TryAddSingleton<IHierarchyView, HierarchyView>();
            services.TryAddSingleton<IHierarchyViewFactory, HierarchyViewFactory>();
            services.TryAddSingleton<HierarchyNodeModelFactory>();
            services.TryAddSingleton<IEntitiesIconCssClassContainer, EntitiesIconCssClassContainer>();
            services.AddEm2sAuthorization();
            return registry;
        }

        /// <summary>Registers a node filter for the named hierarchy once the runtime has started.</summary>
        public static RuntimeStartedContext RegisterHierarchyNodeFilter<TFilter>(this RuntimeStartedContext context, string hierarchyName)
            where TFilter : class, IHierarchyNodeFilter
        {
            ArgumentNullException.ThrowIfNull(context);
            context.ServiceProvider.GetRequiredService<HierarchyNodeProcessingRegistry>().AddFilter(hierarchyName, typeof(TFilter));
            return context;
        }
    }
}
