/*
 * Publishes entities of one type at a path, backed by the default entity hierarchy. A single
 * private data source object is passed to Publish as the list source and again as the identifiable
 * source, so listing and lookup by id share one class. Each call resolves the hierarchy service
 * from the request context: listing returns the type's descendants, and lookup parses the id as a
 * Guid and finds its node.
 */
using System.Collections;
using FendaVia.Em2s;
using FendaVia.Em2s.ServiceModel.Publication;
using FendaVia.Em2s.ServiceModel.Publication.Fluent;
using FendaVia.Influx.Hierarchies;

namespace FendaVia.Influx.PublicationService
{
    /// <summary>
    /// Main registration class for aquadvanced specific publication extensions to be used by <see cref="WebServiceDescriptionBuilder"/>.
    /// </summary>
    public static partial class AquadvancedWebServiceDescriptionBuilderExtensions
    {
        /// <summary>
        /// Publishes the entity identified by <paramref name="path"/> based on aquadvanced default hierarchy.
        /// </summary>
        public static EndpointDescriptionBuilder PublishFromDefaultHierarchy<TEntity>(
            this WebServiceDescriptionBuilder builder,
            string path,
            Action<IdentifiableDataSourceOptionsConfigurator> identifiableDataSourceOptions)
            where TEntity : IEntityBase
        {
            ValidationHelper.IsNotNull(builder);
            ValidationHelper.IsNotNull(path);

            // The same instance serves both roles below, which is why it implements both data
            // source interfaces.
            var dataSource = new HierarchyDataSourceBuilder<TEntity>();

            return builder
                .Publish(dataSource, path)
                .WithIdentifiableDataSource<TEntity>(
                    dataSource,
                    "id",
                    (TEntity entity) => entity.Id,
                    identifiableDataSourceOptions);
        }

        /// <summary>
        /// Holds no state; every call fetches the hierarchy service from the request context, so
        /// one instance can serve all requests.
        /// </summary>
        private sealed class HierarchyDataSourceBuilder<TEntity>
            : IDataSource, IIdentifiableDataSource
            where TEntity : IEntityBase
        {
            public Task<IEnumerable> GetDataAsync(
                IPublicationRequestContext context,
                CancellationToken cancellationToken = default)
            {
                // The work runs synchronously and is wrapped in an already completed task.
                var descendants = context.GetService<IHierarchyService>().GetDescendantsUsingDefaultHierarchy<TEntity>();
                return Task.FromResult<IEnumerable>(descendants);
            }

            public Task<object> GetDataAsync(
                IPublicationRequestContext context,
                string id,
                CancellationToken cancellationToken = default)
            {
                // An id that is not a Guid, such as "abc", is rejected with "Invalid id 'abc'"
                // before the hierarchy is queried.
                if (!Guid.TryParse(id, out var entityId))
                {
                    throw new DataSourceParameterException($"Invalid id '{id}'");
                }

                var node = context.GetService<IHierarchyService>().GetNode("Default", entityId).FindEntity(entityId);

                if (node == null)
                {
                    // An id with no matching node yields a null result rather than an exception.
                    return Task.FromResult<object>(null!);
                }

                // The node's payload is cast to EntityHierarchyNode to reach the entity; a payload
                // of another type would throw InvalidCastException.
                return Task.FromResult<object>(((EntityHierarchyNode)node.Node).Entity);
            }
        }
    }
}
