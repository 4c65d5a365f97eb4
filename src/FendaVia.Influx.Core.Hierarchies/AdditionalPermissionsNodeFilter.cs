/*
 * Adds permission tags to each entity hierarchy node by asking the authorization checker, once per
 * permission, whether it is granted on that node's Id. The base enrichment runs first, then each
 * check runs in turn and adds its tag only when the permission is granted. The checks do not
 * depend on each other, so a node can end up with any mix of these tags. This filter only adds
 * tags; it never removes one.
 */
using System.Diagnostics.CodeAnalysis;

using FendaVia.Em2s.Hierarchies;
using FendaVia.Influx.Security;

using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Web.API.Hierarchy;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    [ExcludeFromCodeCoverage]
    public class AdditionalPermissionsNodeFilter : HierarchyNodeFilter<EntityHierarchyNode>
    {
        /// <summary>
        /// Answers whether a given permission is granted on a given node id; every check in
        /// OnEnrichNode goes through it.
        /// </summary>
        private readonly IAuthorizationChecker authorizationChecker;
        public AdditionalPermissionsNodeFilter(IAuthorizationChecker authorizationChecker)
        {
            this.authorizationChecker = authorizationChecker;
        }

        protected override void OnEnrichNode(EntityHierarchyNode node, IHierarchyNodeEnrichContext context)
        {
            base.OnEnrichNode(node, context);

            // Each check blocks the calling thread until it finishes; GetAwaiter().GetResult()
            // rethrows the check's own exception rather than an AggregateException, which stops
            // the remaining checks for this node.
            if (authorizationChecker.IsGrantedAsync(InfluxHierarchicalPermissions.ReportsManager, node.Id).GetAwaiter().GetResult())
                context.Tags.Add(NodePermissionTags.CanManageReports);

            #region Influx Permissions

            if (authorizationChecker.IsGrantedAsync(InfluxHierarchicalPermissions.RainFallView, node.Id).GetAwaiter().GetResult())
                context.Tags.Add(NodePermissionTags.CanViewRainFall);

            if (authorizationChecker.IsGrantedAsync(InfluxHierarchicalPermissions.EcpView, node.Id).GetAwaiter().GetResult())
                context.Tags.Add(NodePermissionTags.CanViewInfiltration);

            if (authorizationChecker.IsGrantedAsync(InfluxHierarchicalPermissions.Operation, node.Id).GetAwaiter().GetResult())
                context.Tags.Add(NodePermissionTags.CanViewOperation);

            if (authorizationChecker.IsGrantedAsync(InfluxHierarchicalPermissions.SandreExport, node.Id).GetAwaiter().GetResult())
                context.Tags.Add(NodePermissionTags.CanViewSandre);

            if (authorizationChecker.IsGrantedAsync(InfluxHierarchicalPermissions.SynopticManager, node.Id).GetAwaiter().GetResult())
                context.Tags.Add(NodePermissionTags.CanViewSynoptic);

            // This is the one check that reads a platform permission rather than an Influx one.
            if (authorizationChecker.IsGrantedAsync(PlatformHierarchicalPermissions.TimeSeriesManualDataEntry, node.Id).GetAwaiter().GetResult())
                context.Tags.Add(NodePermissionTags.CanViewDataImport);

            if (authorizationChecker.IsGrantedAsync(InfluxHierarchicalPermissions.EquipmentConstraintsView, node.Id).GetAwaiter().GetResult())
                context.Tags.Add(NodePermissionTags.CanViewWorksiteConstraints);

            if (authorizationChecker.IsGrantedAsync(InfluxHierarchicalPermissions.EventsViewer, node.Id).GetAwaiter().GetResult())
                context.Tags.Add(NodePermissionTags.CanViewEvents);

            if (authorizationChecker.IsGrantedAsync(InfluxHierarchicalPermissions.EventsManagerPermission, node.Id).GetAwaiter().GetResult())
                context.Tags.Add(NodePermissionTags.CanManageEvents);

            if (authorizationChecker.IsGrantedAsync(InfluxHierarchicalPermissions.FluxDiagramManager, node.Id).GetAwaiter().GetResult())
                context.Tags.Add(NodePermissionTags.CanViewFluxDiagram);

            #endregion
        }
    }
}
