/*
 * Entity Framework Core context over SQL Server that exposes the TimeSeriesInstance table, keyed
 * by Id, as a set of SqlTimeSeriesInstance rows. It is configured from a connection string passed
 * to its constructor.
 */
using Microsoft.EntityFrameworkCore;
using FendaVia.Em2s;

namespace FendaVia.Influx.TimeSeries;

public class SqlTimeSeriesInstanceDbContext : DbContext
{
    private readonly string connectionString;

    public SqlTimeSeriesInstanceDbContext(string connectionString)
    {
        // The string is checked before it is stored, because OnConfiguring hands it to
        // UseSqlServer.
        ValidationHelper.IsNotNullOrWhiteSpace(connectionString, nameof(connectionString));

        this.connectionString = connectionString;
    }

    public DbSet<SqlTimeSeriesInstance> TimeSeriesInstance
    {
        get
        {
            return Set<SqlTimeSeriesInstance>();
        }
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        optionsBuilder.UseSqlServer(connectionString);
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The table name and key are declared explicitly here.
        modelBuilder.Entity<SqlTimeSeriesInstance>().ToTable("TimeSeriesInstance");
        modelBuilder.Entity<SqlTimeSeriesInstance>().HasKey(i => i.Id);
    }
}
