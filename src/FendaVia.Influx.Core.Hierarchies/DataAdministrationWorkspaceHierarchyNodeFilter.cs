/*
 * Grants or strips data administration tags on entity nodes. When a simulation id is set on
 * InfluxAsyncQueryOptions, it removes the administration tags and stops. Otherwise it runs the
 * edit-and-validate permission check synchronously and, if the check passes, allows data
 * administration. Scalar time series also get a flag for being sourced or computed.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;

using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Web.API;
using Lordetro.Em2s.Application.Web.API.Hierarchy;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    public class DataAdministrationWorkspaceHierarchyNodeFilter : HierarchyNodeFilter<EntityHierarchyNode>
    {
        private readonly IAuthorizationChecker authorizationChecker;

        public DataAdministrationWorkspaceHierarchyNodeFilter(IAuthorizationChecker authorizationChecker)
        {
            this.authorizationChecker = authorizationChecker;
        }

        protected override void OnEnrichNode(EntityHierarchyNode node, IHierarchyNodeEnrichContext context)
        {
            base.OnEnrichNode(node, context);

            // Nothing is granted during a simulation, and tags that earlier enrichment may already
            // have added are removed.
            if (InfluxAsyncQueryOptions.SimulationId.HasValue)
            {
                ClearAdministrationTags(context);

                return;
            }

            // Administration
            FendaVia.Em2s.AsyncHelper.RunSynchronously(async () =>
            {
                if (await AuthorizationCheckerHelper.CanEditAndValidateTimeSeriesDataAsync(authorizationChecker, node.Id))
                {
                    context.Tags.AllowTimeSeriesDataAdministration(true);

                    // If a series has both a Source and a ComputeMethod, the Source wins, so the
                    // series is marked sourced and can be validated inline, but is never marked
                    // computed.
                    if (node.Entity is ScalarTimeSeries scalarTimeSeries)
                    {
                        if (scalarTimeSeries.Source != null)
                        {
                            context.Tags.AllowTimeSeriesDataAdministration(isSourced: true);
                            context.Tags.Add("CanInlineValidate");
                        }

                        else if (scalarTimeSeries.ComputeMethod != null)
                            context.Tags.AllowTimeSeriesDataAdministration(isComputed: true);
                    }
                }
            });
        }

        /// <summary>
        /// Removes tags by their literal names, so these strings must stay in step with the names
        /// of the tags that were added.
        /// </summary>
        private void ClearAdministrationTags(IHierarchyNodeEnrichContext context)
        {
            context.Tags.Remove("AllowDataAdministration");
            context.Tags.Remove("CanDeleteData");
            context.Tags.Remove("CanAcquireData");
            context.Tags.Remove("AllowDataEditionAndValidation");
            context.Tags.Remove("CanInlineValidate");
        }
    }
}
