/*
 * Builds the menu items for a build context. Three left-side entries, for data editing, data
 * import and integrated reports, are added only when the execution entity store holds at least one
 * entity of the matching kind. A fixed set of top-left entries follows them. Each entry pairs a
 * localized title with a route, and access is limited either by a hierarchical permission or by
 * the Supervisor role. The conditional entries always come before the fixed ones in the returned
 * list.
 */
using Microsoft.Extensions.DependencyInjection;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Web.API.Abstractions.Menu;
using FendaVia.Em2s;
using IServiceProvider = System.IServiceProvider;
using FendaVia.Influx.Client;
using FendaVia.Influx.Security;
using FendaVia.Influx.Execution;
using System.Diagnostics.CodeAnalysis;
namespace FendaVia.Influx.Em2sExtensions.Menu
{
    [ExcludeFromCodeCoverage]
    public class CoreMenuProvider : MenuProvider
    {
        public CoreMenuProvider(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        protected override Task<IReadOnlyList<MenuItemBase>> GetMenuItemsAsync(MenuItemBuildContext menuItemBuildContext)
        {
            // The store is resolved from the provider on each call, so each menu build sees the
            // entities present at that moment; GetRequiredService throws if none is registered.
            var executionEntityStore = ServiceProvider.GetRequiredService<IExecutionEntityStore>();

            var coreMenus = new List<MenuItemBase>();
            // Example: a store with reports but no edit forms or imports yields only the
            // integrated reports entry, followed by the fixed items.
            if (IsDataEditFormsMenuAvailable(executionEntityStore))
                coreMenus.Add(BuildDataEditMenuItem(menuItemBuildContext));
            if (IsDataImportMenuAvailable(executionEntityStore))
                coreMenus.Add(BuildDataImportMenuItem(menuItemBuildContext));
            if (IsIntegratedReportMenuAvailable(executionEntityStore))
                coreMenus.Add(BuildIntegratedReportMenuItem(menuItemBuildContext));
            // Fixed entries are appended after the conditional ones, so their relative order does
            // not depend on which entity kinds exist.
            coreMenus.AddRange(BuildCoreMenuItems(menuItemBuildContext));

            // The list is built synchronously and returned as an already completed task.
            return Task.FromResult((IReadOnlyList<MenuItemBase>)coreMenus);
        }

        #region Menu to activate

        /// <summary>
        /// The three availability checks differ only in the entity type they query.
        /// </summary>
        private bool IsDataEditFormsMenuAvailable(IExecutionEntityStore executionEntityStore)
        {
            return executionEntityStore.GetEntities<DataEditForm>().Any();
        }

        private bool IsDataImportMenuAvailable(IExecutionEntityStore executionEntityStore)
        {
            return executionEntityStore.GetEntities<DataImportBase>().Any();
        }

        private bool IsIntegratedReportMenuAvailable(IExecutionEntityStore executionEntityStore)
        {
            return executionEntityStore.GetEntities<ReportBase>().Any();
        }

        #endregion

        /// <summary>
        /// Data edit and data import share the manual data entry permission, so a profile granted
        /// it sees both entries whenever both kinds of entity exist.
        /// </summary>
        private MenuItemBase BuildDataEditMenuItem(MenuItemBuildContext menuItemBuildContext)
        {
            return MenuItemRouterLink.Create(LocalizableString.FromResource(() => MenuResources.DATA_EDIT), menuItemBuildContext, MenuCategory.Left)
                .WithRouterLink("/edit")
                .WithIconCssClass("fas fa-edit")
                .WithProfilesPermissions(PlatformHierarchicalPermissions.TimeSeriesManualDataEntry);
        }

        private MenuItemBase BuildDataImportMenuItem(MenuItemBuildContext menuItemBuildContext)
        {
            return MenuItemRouterLink.Create(LocalizableString.FromResource(() => MenuResources.DATA_IMPORT), menuItemBuildContext, MenuCategory.Left)
                .WithRouterLink("/imports")
                .WithIconCssClass("fas fa-file-import")
                .WithProfilesPermissions(PlatformHierarchicalPermissions.TimeSeriesManualDataEntry);
        }

        /// <summary>
        /// Unlike the other two conditional entries, integrated reports is gated by a permission
        /// from the Influx hierarchy rather than the platform one.
        /// </summary>
        private MenuItemBase BuildIntegratedReportMenuItem(MenuItemBuildContext menuItemBuildContext)
        {
            return MenuItemRouterLink.Create(LocalizableString.FromResource(() => MenuResources.INTEGRATED_REPORTS), menuItemBuildContext, MenuCategory.Left)
                .WithRouterLink("/integrated-reports")
                .WithIconCssClass("far fa-file-alt")
                .WithProfilesPermissions(InfluxHierarchicalPermissions.ReportsViewer);
        }

        /// <summary>
        /// Builds the entries shown regardless of configured entities; a new fixed entry belongs
        /// here and can follow the category, route and gating pattern of its neighbours.
        /// </summary>
        private IEnumerable<MenuItemBase> BuildCoreMenuItems(MenuItemBuildContext menuItemBuildContext)
        {
            var list = new List<MenuItemBase>();

            // Only the events entry sets an explicit order, with value 50; the others keep
            // whatever default the menu builder applies.
            list.Add(MenuItemRouterLink.Create(LocalizableString.FromResource(() => MenuResources.EVENTS), menuItemBuildContext, MenuCategory.TopLeft)
                .WithRouterLink("/events")
                .WithIconCssClass("aqvz-i aqvz-i aqvz-i--caution")
                .WithOrder(50)
                .WithProfilesPermissions(InfluxHierarchicalPermissions.EventsViewer));

            // Data validation is permission-gated like events but placed under the workspace group
            // instead of the top level.
            list.Add(MenuItemRouterLink.Create(LocalizableString.FromResource(() => MenuResources.DATA_VALIDATION), menuItemBuildContext, MenuCategory.TopLeft)
                .WithRouterLink("/data-forcing-values")
                .WithIconCssClass("fas fa-exclamation")
                .WithProfilesPermissions(PlatformHierarchicalPermissions.DataValidation)
                .AsChildOfWorkspace());

            // From here on every entry is restricted to the Supervisor role, placed under the
            // administration group, and sets no icon.
            list.Add(MenuItemRouterLink.Create(LocalizableString.FromResource(() => MenuResources.MODELS), menuItemBuildContext, MenuCategory.TopLeft)
                .WithRouterLink("/admin/models")
                .WithRoles(PlatformRoles.Supervisor)
                .AsChildOfAdministration());

            list.Add(MenuItemRouterLink.Create(LocalizableString.FromResource(() => MenuResources.CONNECTORS), menuItemBuildContext, MenuCategory.TopLeft)
                .WithRouterLink("/connectors")
                .WithRoles(PlatformRoles.Supervisor)
                .AsChildOfAdministration());

            list.Add(MenuItemRouterLink.Create(LocalizableString.FromResource(() => MenuResources.TASKS), menuItemBuildContext, MenuCategory.TopLeft)
                .WithRouterLink("/admin/tasks")
                .WithRoles(PlatformRoles.Supervisor)
                .AsChildOfAdministration());

            list.Add(MenuItemRouterLink.Create(LocalizableString.FromResource(() => MenuResources.SYNOPTIC), menuItemBuildContext, MenuCategory.TopLeft)
                .WithRouterLink("/synoptic")
                .WithRoles(PlatformRoles.Supervisor)
                .AsChildOfAdministration());

            list.Add(MenuItemRouterLink.Create(LocalizableString.FromResource(() => MenuResources.VIEWS_CONFIGURATION), menuItemBuildContext, MenuCategory.TopLeft)
                .WithRouterLink("/admin/views-configuration")
                .WithRoles(PlatformRoles.Supervisor)
                .AsChildOfAdministration());

            list.Add(MenuItemRouterLink.Create(LocalizableString.FromResource(() => MenuResources.DATA_ADMINISTRATION), menuItemBuildContext, MenuCategory.TopLeft)
                .WithRouterLink("/admin/data")
                .WithRoles(PlatformRoles.Supervisor)
                .AsChildOfAdministration());

            list.Add(MenuItemRouterLink.Create(LocalizableString.FromResource(() => MenuResources.SCENARIOS), menuItemBuildContext, MenuCategory.TopLeft)
                .WithRouterLink("/admin/scenarios")
                .WithRoles(PlatformRoles.Supervisor)
                .AsChildOfAdministration());

            list.Add(MenuItemRouterLink.Create(LocalizableString.FromResource(() => MenuResources.FLUX_DIAGRAM), menuItemBuildContext, MenuCategory.TopLeft)
                .WithRouterLink("/flux-diagram")
                .WithRoles(PlatformRoles.Supervisor)
                .AsChildOfAdministration());

            return list;
        }
    }
}
