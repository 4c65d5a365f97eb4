using System;
using System.Threading.Tasks;
using Lordetro.Em2s.Application.Authorization;

namespace FendaVia.Influx
{
    /// <summary>
    /// Permission checks shared by the hierarchy nodes and filters.
    /// </summary>
    public static class AuthorizationCheckerHelper
    {
        /// <summary>
        /// Whether the current user may edit and validate the data of the time series under the node <paramref name="nodeId"/>
        /// (the platform's data validation permission on that node).
        /// </summary>
        public static Task<bool> CanEditAndValidateTimeSeriesDataAsync(IAuthorizationChecker authorizationChecker, Guid nodeId)
        {
            if (authorizationChecker == null)
            {
                throw new ArgumentNullException(nameof(authorizationChecker));
            }

            return authorizationChecker.IsGrantedAsync(PlatformHierarchicalPermissions.DataValidation, new SecurableHierarchyNode(nodeId));
        }

        /// <summary>
        /// Synchronous form of <see cref="CanEditAndValidateTimeSeriesDataAsync"/>.
        /// </summary>
        public static bool CanEditAndValidateTimeSeriesData(IAuthorizationChecker authorizationChecker, Guid nodeId)
        {
            return CanEditAndValidateTimeSeriesDataAsync(authorizationChecker, nodeId).ConfigureAwait(false).GetAwaiter().GetResult();
        }
    }
}
