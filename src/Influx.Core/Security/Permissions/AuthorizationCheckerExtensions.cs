using System;
using Lordetro.Em2s.Application.Authorization;

namespace FendaVia.Influx.Security.Permissions
{
    /// <summary>
    /// Influx permission checks on the <see cref="IAuthorizationChecker"/>.
    /// </summary>
    public static class AuthorizationCheckerExtensions
    {
        /// <summary>
        /// Whether the current user may view the events of the entity (hierarchy node) <paramref name="entityId"/>:
        /// the <see cref="InfluxHierarchicalPermissions.EventsViewer"/> permission on that node.
        /// </summary>
        public static bool CanViewEvents(this IAuthorizationChecker authorizationChecker, Guid entityId)
        {
            if (authorizationChecker == null)
            {
                throw new ArgumentNullException(nameof(authorizationChecker));
            }

            return authorizationChecker
                .IsGrantedAsync(InfluxHierarchicalPermissions.EventsViewer, new SecurableHierarchyNode(entityId))
                .ConfigureAwait(false).GetAwaiter().GetResult();
        }
    }
}
