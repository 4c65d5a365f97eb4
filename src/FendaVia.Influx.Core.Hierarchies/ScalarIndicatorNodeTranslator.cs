/*
 * Turns a scalar indicator node into a client model whose type is set to the node class name. The
 * model takes its path from the owning entity's path, so it shares the path of that entity. It
 * also gets a fresh data source built from the node, the icon class for the node type and an
 * AllowViewData tag on every node.
 */
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;

using Lordetro.Em2s.Application.TimeSeries;
using Lordetro.Em2s.Application.Web.API.Abstractions.Hierarchy;
using Lordetro.Em2s.Application.Web.API.Hierarchy;
using Lordetro.Em2s.Configuration.Services;


namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    public class ScalarIndicatorNodeTranslator : HierarchyNodeTranslator<ScalarIndicatorHierarchyNode>
    {
        private const string AllowViewDataTag = "AllowViewData";
        private readonly IEntitiesIconCssClassContainer entitiesIconCssClassContainer;

        public ScalarIndicatorNodeTranslator(IEntitiesIconCssClassContainer entitiesIconCssClassContainer)
        {
            this.entitiesIconCssClassContainer = entitiesIconCssClassContainer;
        }

        protected override HierarchyNodeModel? OnTranslate(ScalarIndicatorHierarchyNode node, IHierarchyNodeTranslationContext context)
        {
            return TranslateToModel(node, context)
                .SetType(nameof(ScalarIndicatorHierarchyNode));
        }

        private HierarchyNodeModel TranslateToModel(ScalarIndicatorHierarchyNode node, IHierarchyNodeTranslationContext context)
        {
            var model = new HierarchyNodeModel(node)
            {
                Path = context.HierarchyService.GetEntityPath(node.Hierarchy, node.EntityId).FullName,
                DataSource = new ScalarIndicatorDataSource(node),
                IconCssClass = this.entitiesIconCssClassContainer.GetIconCssClass(typeof(ScalarIndicatorHierarchyNode))
            };

            model.Tags.Add(AllowViewDataTag);

            // When the indicator has no quantity, the attribute still exists and holds
            // DisplayUnitInformation.Empty, so the "DisplayUnitInformation" key is always present.
            DisplayUnitInformation displayUnitInformation = node.ScalarIndicator.Quantity != null ? new DisplayUnitInformation(node.ScalarIndicator.Quantity) : DisplayUnitInformation.Empty;
            model.Attributes.Add("DisplayUnitInformation", displayUnitInformation);

            return model;
        }
    }
}
