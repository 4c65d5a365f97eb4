/*
 * Adds a hierarchical container node for UserEventConfiguration entities under the system node of
 * the configuration tree. The node is labelled with the localized user event configuration
 * resource.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Configuration;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Configuration.Services.ConfigurationTree;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// User event configuration tree builder.
    /// </summary>
    public class UserEventConfigurationTreeBuilder : IConfigurationTreeServiceBuilder
    {
        /// <inheritdoc />
        public void Configure(IConfigurationTreeService treeService)
        {
            // Fails before any tree access when no service is given.
            if (treeService is null) throw new ArgumentNullException(nameof(treeService));
            
            NodeContainerNode systemNode = treeService.GetSystemNode();
            
            // The display name is built from a resource accessor, while the name takes the
            // resource string at the time Configure runs.
            EntityContainerNode eventNode = EntityContainerNode.Create<UserEventConfiguration>()
                .WithHierarchicalMode(true)
                .WithDisplayName(LocalizableString.FromResource(() => EventsResourcesUI.UserEventConfiguration))
                .WithName(EventsResourcesUI.UserEventConfiguration)
                .Build();
            
            // The node is attached by id to the system node obtained above.
            treeService.AddNode( eventNode, systemNode.Id);
        }
    }
}
