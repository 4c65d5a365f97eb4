/*
 * Reads and writes the many-to-many link between time series ids and data container ids. Each call
 * opens its own data context and disposes it before returning; the context comes from a registered
 * factory if one was set, otherwise from SpecializedRepository under a fixed connection string
 * name. Lookups return materialized arrays. AddIfDoesntExists inserts a link only when no row with
 * that key pair exists.
 */
namespace FendaVia.Influx.SpecializedRepositories
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.EntityFrameworkCore;

    public sealed class TimeSeriesByDataContainerRepository : ITimeSeriesByDataContainerRepository
    {
        private const string ConnectionStringName = "TimeSeriesByDataContainerRepository";

        /// <summary>
        /// Null until RegisterObjectRepository is called; once set, it replaces the context built
        /// from the connection string name, for example with a test context.
        /// </summary>
        private Func<ISpecializedRepositoriesDataContext>? innerRepositoryFactory;

        public TimeSeriesByDataContainerRepository()
        { }

        public void RegisterObjectRepository(Func<ISpecializedRepositoriesDataContext> factory)
        {
            this.innerRepositoryFactory = factory;
        }

        public async Task<IReadOnlyList<Guid>> GetTimeSeriesIdByContainerIdAsync(int containerId, CancellationToken cancellationToken = default)
        {
            using var repository = this.CreateDataContext();
            {
                return await repository.TimeSeriesByDataContainer.AsQueryable()
                    .Where(t => t.DataContainerId == containerId)
                    .Select(t => t.TimeSeriesId)
                    .ToArrayAsync(cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        public async Task<IReadOnlyList<int>> GetContainersIdByTimeSeriesIdAsync(Guid timeSeriesId, CancellationToken cancellationToken = default)
        {
            using var repository = this.CreateDataContext();
            {
                return await repository.TimeSeriesByDataContainer.AsQueryable()
                    .Where(c => c.TimeSeriesId == timeSeriesId)
                    .Select(t => t.DataContainerId)
                    .ToArrayAsync(cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns the count SaveChangesAsync reports, 1 for a newly added link, or 0 when the pair
        /// was already present and nothing was written.
        /// </summary>
        public async Task<int> AddIfDoesntExists(Guid timeSeriesId, int containerId, CancellationToken cancellationToken = default)
        {
            using var repository = this.CreateDataContext();
            {
                // Key values must follow the key order configured for the entity, TimeSeriesId
                // first and then DataContainerId.
                var reg = await repository.TimeSeriesByDataContainer.FindAsync(timeSeriesId, containerId);
                if (reg == null)
                {
                    repository.TimeSeriesByDataContainer.Add(new()
                    {
                        TimeSeriesId = timeSeriesId,
                        DataContainerId = containerId
                    });

                    return await repository.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
                }

                return await Task.FromResult(0).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The check runs on every call, so a factory registered later takes effect for all
        /// following operations.
        /// </summary>
        private ISpecializedRepositoriesDataContext CreateDataContext()
        {
            return this.innerRepositoryFactory is not null ?
                this.innerRepositoryFactory() :
                SpecializedRepository.CreateRepository(TimeSeriesByDataContainerRepository.ConnectionStringName);
        }
    }
}
