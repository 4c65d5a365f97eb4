/*
 * Declares an Entity Framework Core data context over the specialized repository tables. These
 * cover documents, rain events, simulations and their user and offline variants, user preferences,
 * files, menu items, model executions, hydraulic events and their values, and flux diagrams. They
 * also hold the time series container links, comments and tracker rows. Edits made through the
 * sets are written only when SaveChanges or SaveChangesAsync runs. The context is disposable and
 * is released after use.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using FendaVia.Influx.Execution.ModelsExecution;
using FendaVia.Influx.SpecializedRepositories;
using FendaVia.Influx.SpecializedRepositories.Sql;
using FendaVia.Em2s.TimeSeries.Sql;

namespace FendaVia.Influx.SpecializedRepositories
{
    public interface ISpecializedRepositoriesDataContext : IDisposable
    {
        /// <summary>
        /// Every set is get-only, so callers query, add and remove through it but cannot replace
        /// it.
        /// </summary>
        DbSet<VersionedStringRepositoryDatabase> VersionedStringRepository { get; }

        DbSet<SiteSettingDatabase> SiteSetting { get; }

        DbSet<DocumentDatabase> Document { get; }

        DbSet<DocumentObjectDatabase> DocumentObject { get; }

        DbSet<RainEventDatabase> RainEvent { get; }

        DbSet<TimeSeriesByDataContainerDatabase> TimeSeriesByDataContainer { get; }

        DbSet<TimeSeriesCommentDatabase> TimeSeriesComment { get; }

        DbSet<TimeSeriesDataTrackerDatabase> TimeSeriesDataTracker { get; }

        DbSet<SimulationDatabase> Simulation { get; }
        
        DbSet<InfluxUserSimulationDatabase> InfluxUserSimulation { get; }

        DbSet<InfluxOfflineSimulationDatabase> InfluxOfflineSimulation { get; }

        DbSet<InfluxUserPreferencesDatabase> InfluxUserPreferences { get; }
        DbSet<InfluxUserSimulationTimeSeriesChanges> InfluxUserSimulationTimeSeriesChanges { get; }

        DbSet<FileDatabase> File { get; }

        DbSet<FileContentDatabase> FileContent { get; }

        DbSet<MenuItemDatabase> MenuItem { get; }

        DbSet<ModelExecutionDatabase> ModelExecution { get; }

        DbSet<HydraulicEventDatabase> HydraulicEvent { get; }

        DbSet<HydraulicEventValueDatabase> HydraulicEventValue { get; }

        DbSet<FluxDiagramDatabase> FluxDiagram { get; }

        /// <summary>
        /// Writes pending edits from all sets at once; the returned int comes from the
        /// implementation.
        /// </summary>
        int SaveChanges();

        /// <summary>
        /// Asynchronous form of SaveChanges; the token can cancel the write and defaults to none.
        /// </summary>
        Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);

        /// <summary>
        ///     Be sure to save your changes before calling this method
        /// </summary>
        void CleanTimeSeriesDataTracker();
    }
}
