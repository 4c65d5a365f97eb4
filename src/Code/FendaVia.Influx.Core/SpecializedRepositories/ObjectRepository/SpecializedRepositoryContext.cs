/*
 * Entity Framework Core context that maps the specialized repository tables on SQL Server, one of
 * them in the em2s schema. It is built either from a raw connection string, which OnConfiguring
 * turns into a SQL Server provider, or from prepared options, in which case OnConfiguring adds
 * nothing. Each DbSet property calls Set<T>() on access, so every set shares this context's change
 * tracker. OnModelCreating sets table names, composite keys and relationships that naming
 * conventions cannot infer. CleanTimeSeriesDataTracker runs a stored procedure straight on the
 * connection, outside change tracking.
 */
namespace FendaVia.Influx.SpecializedRepositories
{
using Microsoft.EntityFrameworkCore;
using FendaVia.Em2s;
using FendaVia.Influx.SpecializedRepositories.Sql;

    public class SpecializedRepositoryContext : DbContext, ISpecializedRepositoriesDataContext
    {
        /// <summary>
        /// Null when the options constructor was used; OnConfiguring checks this to decide whether
        /// to attach a provider.
        /// </summary>
        private readonly string connectionString;

        /// <summary>
        /// Rejects a blank string through ValidationHelper before storing it; the provider is
        /// attached later, when EF first configures the context.
        /// </summary>
        public SpecializedRepositoryContext(string connectionString)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(connectionString);

            this.connectionString = connectionString;
        }

        /// <summary>
        /// For options built elsewhere, such as by dependency injection or tests; those options
        /// must already name a provider, because OnConfiguring adds none on this path.
        /// </summary>
        public SpecializedRepositoryContext(DbContextOptions<SpecializedRepositoryContext> options)
            : base(options)
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Keeps the options path intact: with that constructor the field stays null and the
            // supplied provider is left as is.
            if (this.connectionString != null)
            {
                optionsBuilder.UseSqlServer(this.connectionString);
            }
        }

        public DbSet<VersionedStringRepositoryDatabase> VersionedStringRepository => this.Set<VersionedStringRepositoryDatabase>();

        public DbSet<SiteSettingDatabase> SiteSetting => this.Set<SiteSettingDatabase>();

        public DbSet<DocumentDatabase> Document => this.Set<DocumentDatabase>();
        public DbSet<DocumentObjectDatabase> DocumentObject => this.Set<DocumentObjectDatabase>();

        public DbSet<RainEventDatabase> RainEvent => this.Set<RainEventDatabase>();

        public DbSet<TimeSeriesByDataContainerDatabase> TimeSeriesByDataContainer => this.Set<TimeSeriesByDataContainerDatabase>();

        public DbSet<TimeSeriesCommentDatabase> TimeSeriesComment => this.Set<TimeSeriesCommentDatabase>();

        public DbSet<TimeSeriesDataTrackerDatabase> TimeSeriesDataTracker => this.Set<TimeSeriesDataTrackerDatabase>();

        public DbSet<SimulationDatabase> Simulation => this.Set<SimulationDatabase>();

        public DbSet<InfluxUserSimulationDatabase> InfluxUserSimulation => this.Set<InfluxUserSimulationDatabase>();

        public DbSet<InfluxOfflineSimulationDatabase> InfluxOfflineSimulation => this.Set<InfluxOfflineSimulationDatabase>();

        public DbSet<InfluxUserPreferencesDatabase> InfluxUserPreferences => this.Set<InfluxUserPreferencesDatabase>();

        public DbSet<InfluxUserSimulationTimeSeriesChanges> InfluxUserSimulationTimeSeriesChanges => this.Set<InfluxUserSimulationTimeSeriesChanges>();

        public DbSet<FileDatabase> File => this.Set<FileDatabase>();

        public DbSet<FileContentDatabase> FileContent => this.Set<FileContentDatabase>();

        public DbSet<MenuItemDatabase> MenuItem => this.Set<MenuItemDatabase>();

        public DbSet<Execution.ModelsExecution.ModelExecutionDatabase> ModelExecution => this.Set<Execution.ModelsExecution.ModelExecutionDatabase>();

        public DbSet<HydraulicEventDatabase> HydraulicEvent => this.Set<HydraulicEventDatabase>();

        public DbSet<HydraulicEventValueDatabase> HydraulicEventValue => this.Set<HydraulicEventValueDatabase>();

        public DbSet<FluxDiagramDatabase> FluxDiagram => this.Set<FluxDiagramDatabase>();

        /// <summary>
        /// Executes at once against the database rather than on SaveChanges, and entities already
        /// tracked by this context are not refreshed by it.
        /// </summary>
        public void CleanTimeSeriesDataTracker()
        {
            this.Database.ExecuteSqlRaw("exec CleanTimeSeriesDataTracker");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // Rows are keyed by Id together with StartConfigurationVersionId, so one Id can appear
            // once for each starting version.
            modelBuilder.Entity<VersionedStringRepositoryDatabase>()
                .ToTable("VersionedStringRepository")
                .HasKey(e => new { e.Id, e.StartConfigurationVersionId });

            // No key is set for File here, so EF's naming convention chooses it; this collection
            // side pairs with the FileContent relationship configured below.
            modelBuilder.Entity<FileDatabase>()
                .ToTable("File")
                .HasMany(f => f.FileContent)
                .WithOne(fc => fc.File);

            modelBuilder.Entity<FileContentDatabase>()
              .ToTable("FileContent")
              .HasKey(e => new { e.FileId, e.Version });

            // FileId is both the foreign key and the first part of FileContent's key (FileId,
            // Version), so one file can own many contents that differ by Version.
            modelBuilder.Entity<FileContentDatabase>()
                .HasOne(e => e.File)
                .WithMany(s => s.FileContent)
                .HasForeignKey(e => e.FileId);

            // MenuItem points to File through FileViewId rather than a conventionally named
            // column, so the foreign key has to be named explicitly.
            modelBuilder.Entity<MenuItemDatabase>()
                .ToTable("MenuItem")
                .HasOne(e => e.File)
                .WithMany(e => e.MenuItem)
                .HasForeignKey(e => e.FileViewId);

            // Self-reference: Parent holds the parent item's key, forming a tree through
            // ParentMenuItem and Children.
            modelBuilder.Entity<MenuItemDatabase>()
                .HasOne(e => e.ParentMenuItem)
                .WithMany(e => e.Children)
                .HasForeignKey(e => e.Parent);

            modelBuilder.Entity<DocumentDatabase>()
                .ToTable("Document");

            // Composite key (ObjectId, DocumentId) allows each object-document pair only once.
            modelBuilder.Entity<DocumentObjectDatabase>()
                .ToTable("DocumentObject")
                .HasKey(d => new { d.ObjectId, d.DocumentId });

            modelBuilder.Entity<SiteSettingDatabase>()
                .ToTable("SiteSetting")
                .HasKey(e => new { e.KeyName, e.SiteId });

            // One row per login name and setting name, the same pair the InfluxUserPreferences
            // contract carries.
            modelBuilder.Entity<InfluxUserPreferencesDatabase>()
                .ToTable("InfluxUserPreferences")
                .HasKey(e => new { e.LoginName, e.Setting });

            // The only mapping given a schema; the other tables use the default schema.
            modelBuilder.Entity<SimulationDatabase>()
                .ToTable("Simulation", "em2s");

            // SimulationId is the sole key, so there is at most one row per simulation id; the
            // offline simulation mapping below has the same shape.
            modelBuilder.Entity<InfluxUserSimulationDatabase>()
                .ToTable("InfluxUserSimulation")
                .HasKey(e => e.SimulationId);

            modelBuilder.Entity<InfluxUserSimulationDatabase>()
                .HasOne(e => e.Simulation)
                .WithOne(e => e.InfluxUserSimulation);

            modelBuilder.Entity<InfluxOfflineSimulationDatabase>()
                .ToTable("InfluxOfflineSimulation")
                .HasKey(e => e.SimulationId);

            modelBuilder.Entity<InfluxOfflineSimulationDatabase>()
                .HasOne(e => e.Simulation)
                .WithOne(e => e.InfluxOfflineSimulation);

            modelBuilder.Entity<InfluxUserSimulationTimeSeriesChanges>()
                .ToTable("InfluxUserSimulationTimeSeriesChanges")
                .HasKey(e => new { e.SimulationId, e.TimeSeriesId });

            // SimulationId serves as both the first part of the key and the foreign key to the
            // owning user simulation, so each series appears once per simulation.
            modelBuilder.Entity<InfluxUserSimulationTimeSeriesChanges>()
                .HasOne(e => e.InfluxUserSimulation)
                .WithMany(e => e.InfluxUserSimulationTimeSeriesChanges)
                .HasForeignKey(e => e.SimulationId);

            // No DbSet property exposes this entity; it is reached through the
            // InfluxUserSimulationLogs navigation or Set<T>(). Key (SimulationId, Time) allows one
            // entry per simulation per timestamp.
            modelBuilder.Entity<InfluxUserSimulationLogsDatabase>()
                .ToTable("InfluxUserSimulationLogs")
                .HasKey(e => new { e.SimulationId, e.Time });

            modelBuilder.Entity<InfluxUserSimulationLogsDatabase>()
                .HasOne(e => e.InfluxUserSimulation)
                .WithMany(e => e.InfluxUserSimulationLogs)
                .HasForeignKey(e => e.SimulationId);

            modelBuilder.Entity<TimeSeriesByDataContainerDatabase>()
                .ToTable("TimeSeriesByDataContainer")
                .HasKey(i => new { i.TimeSeriesId, i.DataContainerId });

            // Three-part key: one tracked span per owner, simulation and time series.
            modelBuilder.Entity<TimeSeriesDataTrackerDatabase>()
                .ToTable("TimeSeriesDataTracker")
                .HasKey(e => new { e.OwnerId, e.SimulationId, e.TimeSeriesId });

            modelBuilder.Entity<TimeSeriesCommentDatabase>()
                .ToTable("TimeSeriesComment");

            modelBuilder.Entity<RainEventDatabase>()
                .ToTable("RainEvent");

            modelBuilder.Entity<InfluxUserPreferencesDatabase>()
                .ToTable("InfluxUserPreferences")
                .HasKey(e => new { e.LoginName, e.Setting });

            modelBuilder.Entity<Execution.ModelsExecution.ModelExecutionDatabase>().ToTable("ModelExecution");

            modelBuilder.Entity<HydraulicEventDatabase>()
                .ToTable("HydraulicEvent")
                .HasKey(e => e.Id);

            // No foreign key is named here, so EF infers it by convention from
            // HydraulicEventValueDatabase.
            modelBuilder.Entity<HydraulicEventDatabase>()
                .HasMany(e => e.ReferenceValues)
                .WithOne(e => e.HydraulicEvent);

            modelBuilder.Entity<HydraulicEventValueDatabase>()
                .ToTable("HydraulicEventValue")
                .HasKey(e => e.Id);

            modelBuilder.Entity<FluxDiagramDatabase>()
                .ToTable("FluxDiagram")
                .HasKey(e => e.Id);
        }
    }
}
