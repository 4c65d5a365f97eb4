/*
 * Loads and replaces the contents of the TimeSeriesDataTracker table, using a registered context
 * factory if one was set, or otherwise a context from SpecializedRepository under a fixed
 * connection string name.
 */
namespace FendaVia.Influx.SpecializedRepositories;

using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

public class TimeSeriesTrackerRepository : ITimeSeriesTrackerRepository
{
    private const string ConnectionStringName = "TimeSeriesTrackerRepository";

    private Func<ISpecializedRepositoriesDataContext>? innerRepositoryFactory;

    public TimeSeriesTrackerRepository()
    { }

    public void RegisterObjectRepository(Func<ISpecializedRepositoriesDataContext> factory)
    {
        this.innerRepositoryFactory = factory;
    }

    public IEnumerable<TimeSeriesDataTrackerDatabase> GetValues()
    {
        using var repository = this.CreateDataContext();
        {
            // ToList materializes every row before the context is disposed, so callers can
            // enumerate the result afterwards.
            return repository.TimeSeriesDataTracker.ToList();
        }
    }

    /// <summary>
    /// Calls the clean procedure at once, then inserts the given rows in a single SaveChanges; the
    /// procedure call is not part of that save.
    /// </summary>
    public void Save(IEnumerable<TimeSeriesDataTrackerDatabase> changes)
    {
        using var repository = this.CreateDataContext();
        {
            repository.CleanTimeSeriesDataTracker();

            repository.TimeSeriesDataTracker.AddRange(changes);

            repository.SaveChanges();
        }
    }

    private ISpecializedRepositoriesDataContext CreateDataContext()
    {
        return this.innerRepositoryFactory is not null ?
            innerRepositoryFactory() :
            SpecializedRepository.CreateRepository(TimeSeriesTrackerRepository.ConnectionStringName);
    }
}
