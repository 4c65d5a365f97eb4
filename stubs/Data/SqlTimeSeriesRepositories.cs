// Stand-in for the Em2s platform's SQL time-series repositories (FendaVia.Em2s.TimeSeries.Sql and
// .ForecastData.Sql): samples of a series instance (series x data container) in SQL Server tables,
// double values in a float column, other values as bytes through a binary serializer; a replaced
// observed sample is kept in the history table, which the snapshot and records-by-status queries read.
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using FendaVia.Em2s.Data.Sql;
using SqlCommandBuilder = FendaVia.Em2s.Data.Sql.SqlCommandBuilder;
using FendaVia.Em2s.TimeSeries.DataSamples;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Em2s
{
    /// <summary>The site (installation) the application runs for.</summary>
    public partial interface ISiteApplicationInstance
    {
        string Name { get; }

        /// <summary>The configuration the connection strings are read from.</summary>
        IConfiguration Configuration { get; }
    }

    public partial class SiteApplicationInstance : ISiteApplicationInstance
    {
        public SiteApplicationInstance(string name, IConfiguration configuration)
        {
            Name = name;
            Configuration = configuration;
        }

        public string Name { get; }

        public IConfiguration Configuration { get; }
    }
}

namespace FendaVia.Em2s.TimeSeries.DataSamples
{
    /// <summary>Stores the observed samples of the series of one value type.</summary>
    public partial interface ITimeSeriesRepository<TValue>
    {
        Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, IntervalTimeSeriesQuery query, CancellationToken cancellationToken = default);

        Task<DataSample<TValue>> GetDataSampleAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, InstantTimeSeriesQuery query, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<SavedDataSample<TValue>>> SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, IReadOnlyList<DataSample<TValue>> dataSamples, CancellationToken cancellationToken = default);

        Task<int> DeleteDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, DateTime? startTime, DateTime? endTime, bool deleteStatusRecords, CancellationToken cancellationToken = default);

        Task<int> DeleteStatusRecordsAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, DateTime? startTime, DateTime? endTime, CancellationToken cancellationToken = default);
    }

    /// <summary>Stores the forecast samples of the series of one value type.</summary>
    public partial interface ITimeSeriesForecastDataRepository<TValue>
    {
        Task<IReadOnlyList<Forecast>> GetForecastsAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, ForecastIntervalQuery query, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, TimeSeriesForecastDataIntervalQuery query, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<SavedDataSample<TValue>>> SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, ForecastDataSamples<TValue> forecastDataSamples, CancellationToken cancellationToken = default);
    }
}

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>Gives the repository that stores the observed samples of a series.</summary>
    public partial interface ITimeSeriesRepositoryManager
    {
        ITimeSeriesRepository<TValue> GetRepository<TValue>(TimeSeriesBase<TValue> timeSeries);
    }
}

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    /// <summary>Gives the repository that stores the forecast samples of a series.</summary>
    public partial interface ITimeSeriesForecastDataRepositoryManager
    {
        ITimeSeriesForecastDataRepository<TValue> GetRepository<TValue>(TimeSeriesBase<TValue> timeSeries);
    }
}

namespace FendaVia.Em2s.TimeSeries.Sql
{
    /// <summary>Connection of a SQL repository (null: the site's default Em2s repository).</summary>
    public abstract partial class SqlRepositoryOptionsBase
    {
        public string ConnectionString { get; set; }

        /// <summary>Command timeout in seconds (0: the connection's timeout).</summary>
        public int CommandTimeout { get; set; }
    }

    public partial class DoubleSqlTimeSeriesRepositoryOptions : SqlRepositoryOptionsBase
    {
    }

    public partial class BinarySqlTimeSeriesRepositoryOptions : SqlRepositoryOptionsBase
    {
    }

    public partial class SqlTimeSeriesRepositoryManagerOptions
    {
        public DoubleSqlTimeSeriesRepositoryOptions Double { get; set; } = new DoubleSqlTimeSeriesRepositoryOptions();

        public BinarySqlTimeSeriesRepositoryOptions Binary { get; set; } = new BinarySqlTimeSeriesRepositoryOptions();
    }

    public enum ForecastDeletionCriteriaTimeQueryType
    {
        /// <summary>The forecast made at the deletion time.</summary>
        Single = 0,

        /// <summary>The forecasts made at or before the deletion time.</summary>
        UpTo = 1,
    }

    /// <summary>Which forecasts (runs) of a series to delete.</summary>
    public partial class ForecastDeletionCriteria
    {
        public ForecastDeletionCriteria(DateTime deletionTime, ForecastDeletionCriteriaTimeQueryType deletionTimeQueryType = ForecastDeletionCriteriaTimeQueryType.Single)
        {
            DeletionTime = deletionTime;
            DeletionTimeQueryType = deletionTimeQueryType;
        }

        public DateTime DeletionTime { get; set; }

        public ForecastDeletionCriteriaTimeQueryType DeletionTimeQueryType { get; set; }
    }

    /// <summary>Which samples of one forecast to delete: those at or after the deletion time.</summary>
    public partial class ForecastSamplesDeletionCriteria
    {
        public ForecastSamplesDeletionCriteria(DateTime forecastTime, DateTime deletionTime)
        {
            ForecastTime = forecastTime;
            DeletionTime = deletionTime;
        }

        public DateTime ForecastTime { get; set; }

        public DateTime DeletionTime { get; set; }
    }

    /// <summary>
    /// Shared SQL access of the repositories: the series instance (TimeSeriesInstance: Id, TimeSeriesId,
    /// DataContainerId) and the reading / writing of sample rows.
    /// </summary>
    public abstract partial class SqlTimeSeriesRepositoryBase<TValue>
    {
        protected const string InstanceTableName = "TimeSeriesInstance";

        protected const string SampleColumnList = "[time], [Value], [IsMissing], [IsValid], [Status], [Quality], [UpdatedTime], [Tags]";

        private readonly DbProviderFactory provider = SqlClientFactory.Instance;

        protected SqlTimeSeriesRepositoryBase(ISiteApplicationInstance application, SqlRepositoryOptionsBase options, string valueTypeName)
        {
            Options = options ?? throw new ArgumentNullException(nameof(options));
            ConnectionString = options.ConnectionString
                ?? SqlConfiguration.GetConnectionStringWithDefaultFallback(application?.Configuration, SqlConfiguration.DefaultConnectionStringName);
            ValueTypeName = valueTypeName;
        }

        public string ConnectionString { get; }

        protected SqlRepositoryOptionsBase Options { get; }

        /// <summary>Double or Binary: the suffix of the table names.</summary>
        protected string ValueTypeName { get; }

        protected abstract DbType ValueDbType { get; }

        protected abstract object ToDbValue(TValue value);

        protected abstract TValue FromDbValue(object value);

        protected async Task<DbConnection> OpenAsync(CancellationToken cancellationToken)
        {
            DbConnection connection = provider.CreateConnection() ?? throw new InvalidOperationException("Cannot create a SQL connection.");
            connection.ConnectionString = ConnectionString;
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            return connection;
        }

        /// <summary>The command of <paramref name="builder"/> on the connection, in the transaction (null: none).</summary>
        protected DbCommand CreateCommand(DbConnection connection, DbTransaction transaction, SqlCommandBuilder builder)
            => Prepare(builder.Build(), connection, transaction);

        /// <summary>The insert on the connection, in the transaction; it returns the new identity unless <paramref name="identityInsert"/>.</summary>
        protected DbCommand CreateCommand(DbConnection connection, DbTransaction transaction, SqlInsertCommandBuilder insert, bool identityInsert)
            => Prepare(insert.Build(provider, identityInsert), connection, transaction);

        private DbCommand Prepare(DbCommand command, DbConnection connection, DbTransaction transaction)
        {
            command.Connection = connection;
            command.Transaction = transaction;
            command.CommandTimeout = Options.CommandTimeout > 0 ? Options.CommandTimeout : connection.ConnectionTimeout;
            return command;
        }

        protected SqlCommandBuilder NewBuilder() => new SqlCommandBuilder(provider);

        /// <summary>The id of the series instance in the container; created when <paramref name="create"/> is set.</summary>
        protected async Task<int?> GetInstanceIdAsync(DbConnection connection, DbTransaction transaction, TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, bool create, CancellationToken cancellationToken)
        {
            int containerId = dataContainer?.Id ?? TimeSeriesDataContainer.DefaultId;
            using SqlCommandBuilder builder = NewBuilder();
            builder.WriteKeyword("SELECT");
            builder.WriteColumn("Id");
            builder.WriteKeyword("FROM");
            builder.WriteTable(InstanceTableName);
            builder.WriteKeyword("WHERE");
            builder.WriteColumn("TimeSeriesId");
            builder.WriteOperator("=");
            builder.WriteParameter("timeSeriesId", DbType.Guid, timeSeries.Id);
            builder.WriteOperator("AND");
            builder.WriteColumn("DataContainerId");
            builder.WriteOperator("=");
            builder.WriteParameter("dataContainerId", DbType.Int32, containerId);
            var insert = new SqlInsertCommandBuilder(InstanceTableName)
            {
                Values =
                {
                    new SqlColumnValue("TimeSeriesId", DbType.Guid, timeSeries.Id),
                    new SqlColumnValue("DataContainerId", DbType.Int32, containerId),
                },
            };
            return await FindOrAddIdAsync(connection, transaction, builder, create ? insert : null, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>The id that <paramref name="select"/> finds; else the identity of the row that <paramref name="insert"/>
        /// adds, or null when there is no insert.</summary>
        protected async Task<int?> FindOrAddIdAsync(DbConnection connection, DbTransaction transaction, SqlCommandBuilder select, SqlInsertCommandBuilder insert, CancellationToken cancellationToken)
        {
            using (DbCommand command = CreateCommand(connection, transaction, select))
            {
                object id = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
                if (id != null && id is not DBNull)
                {
                    return Convert.ToInt32(id, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            if (insert == null)
            {
                return null;
            }
            using DbCommand insertCommand = CreateCommand(connection, transaction, insert, false);
            return Convert.ToInt32(await insertCommand.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Writes "[keyColumn] = @key" and the time bounds that are given (both included).</summary>
        protected static void WriteKeyAndTimes(SqlCommandBuilder builder, string keyColumn, int key, DateTime? startTime, DateTime? endTime)
        {
            builder.WriteColumn(keyColumn);
            builder.WriteOperator("=");
            builder.WriteParameter("key", DbType.Int32, key);
            if (startTime.HasValue)
            {
                builder.WriteOperator("AND");
                builder.WriteColumn("time");
                builder.WriteOperator(">=");
                builder.WriteParameter("startTime", DbType.DateTime2, startTime.Value);
            }
            if (endTime.HasValue)
            {
                builder.WriteOperator("AND");
                builder.WriteColumn("time");
                builder.WriteOperator("<=");
                builder.WriteParameter("endTime", DbType.DateTime2, endTime.Value);
            }
        }

        /// <summary>The rows of <paramref name="keyColumn"/> = <paramref name="key"/> between two times (both included) that pass
        /// the filters of <paramref name="filters"/> (none when null), in time order.</summary>
        protected async Task<List<DataSample<TValue>>> SelectSamplesAsync(DbConnection connection, DbTransaction transaction, string table, string keyColumn, int key, DateTime startTime, DateTime endTime, TimeSeriesQueryBase filters, CancellationToken cancellationToken)
        {
            using SqlCommandBuilder builder = NewBuilder();
            builder.WriteKeyword("SELECT");
            builder.Write(SampleColumnList);
            builder.WriteKeyword("FROM");
            builder.WriteTable(table);
            builder.WriteKeyword("WHERE");
            WriteKeyAndTimes(builder, keyColumn, key, startTime, endTime);
            WriteQueryFilters(builder, filters);
            builder.WriteKeyword("ORDER BY");
            builder.WriteColumn("time");
            using DbCommand command = CreateCommand(connection, transaction, builder);
            return await ReadSamplesAsync(command, cancellationToken).ConfigureAwait(false);
        }

        protected async Task<List<DataSample<TValue>>> ReadSamplesAsync(DbCommand command, CancellationToken cancellationToken)
        {
            var result = new List<DataSample<TValue>>();
            using DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                result.Add(ReadSample(reader));
            }
            return result;
        }

        /// <summary>
        /// Saves the samples in the rows of <paramref name="keyColumn"/> = <paramref name="key"/>, in order: a sample replaces the
        /// row at its time, which goes to <paramref name="historyTable"/> (with an InstanceId column) when one is given.
        /// </summary>
        protected async Task<IReadOnlyList<SavedDataSample<TValue>>> ReplaceSamplesAsync(DbConnection connection, DbTransaction transaction, string table, string keyColumn, int key, string historyTable, IReadOnlyList<DataSample<TValue>> samples, CancellationToken cancellationToken)
        {
            Dictionary<DateTime, DataSample<TValue>> stored = (await SelectSamplesAsync(connection, transaction, table, keyColumn, key, samples.Min(s => s.Time), samples.Max(s => s.Time), null, cancellationToken).ConfigureAwait(false))
                .ToDictionary(s => s.Time);
            var saved = new List<SavedDataSample<TValue>>();
            foreach (DataSample<TValue> sample in samples)
            {
                stored.TryGetValue(sample.Time, out DataSample<TValue> previous);
                if (previous != null)
                {
                    if (historyTable != null)
                    {
                        await InsertSampleAsync(connection, transaction, historyTable, "InstanceId", key, previous, cancellationToken).ConfigureAwait(false);
                    }
                    await DeleteSamplesAsync(connection, transaction, table, keyColumn, key, sample.Time, sample.Time, cancellationToken).ConfigureAwait(false);
                }
                await InsertSampleAsync(connection, transaction, table, keyColumn, key, sample, cancellationToken).ConfigureAwait(false);
                stored[sample.Time] = sample;
                saved.Add(new SavedDataSample<TValue>(sample, previous));
            }
            return saved;
        }

        private async Task InsertSampleAsync(DbConnection connection, DbTransaction transaction, string table, string keyColumn, int key, DataSample<TValue> sample, CancellationToken cancellationToken)
        {
            var insert = new SqlInsertCommandBuilder(table);
            insert.Values.Add(new SqlColumnValue(keyColumn, DbType.Int32, key));
            foreach (SqlColumnValue column in SampleColumns(sample))
            {
                insert.Values.Add(column);
            }
            using DbCommand command = CreateCommand(connection, transaction, insert, true);
            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>Deletes the rows of <paramref name="keyColumn"/> = <paramref name="key"/> between the times given; returns their number.</summary>
        protected async Task<int> DeleteSamplesAsync(DbConnection connection, DbTransaction transaction, string table, string keyColumn, int key, DateTime? startTime, DateTime? endTime, CancellationToken cancellationToken)
        {
            using SqlCommandBuilder builder = NewBuilder();
            builder.WriteKeyword("DELETE FROM");
            builder.WriteTable(table);
            builder.WriteKeyword("WHERE");
            WriteKeyAndTimes(builder, keyColumn, key, startTime, endTime);
            using DbCommand command = CreateCommand(connection, transaction, builder);
            return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>Writes the columns of a sample row (after the key columns).</summary>
        protected IEnumerable<SqlColumnValue> SampleColumns(DataSample<TValue> sample)
        {
            yield return new SqlColumnValue("time", DbType.DateTime2, sample.Time);
            yield return new SqlColumnValue("Value", ValueDbType, sample.IsMissing ? null : ToDbValue(sample.Value));
            yield return new SqlColumnValue("IsMissing", DbType.Boolean, sample.IsMissing);
            yield return new SqlColumnValue("IsValid", DbType.Boolean, sample.IsValid);
            yield return new SqlColumnValue("Status", DbType.Byte, (byte)sample.Status.Priority);
            yield return new SqlColumnValue("Quality", DbType.Byte, (byte)sample.Quality);
            yield return new SqlColumnValue("UpdatedTime", DbType.DateTime2, sample.UpdatedTime);
            yield return new SqlColumnValue("Tags", DbType.String, sample.Tags.Count == 0 ? null : string.Join("\n", sample.Tags.Select(t => t.Value == null ? t.Name : t.Name + "=" + t.Value)));
        }

        /// <summary>Reads a sample row selected with <see cref="SampleColumnList"/>.</summary>
        protected DataSample<TValue> ReadSample(DbDataReader reader)
        {
            DateTime time = DateTime.SpecifyKind(reader.GetDateTime(0), DateTimeKind.Utc);
            bool isMissing = reader.GetBoolean(2);
            var builder = isMissing
                ? DataSampleBuilder<TValue>.CreateMissing(time)
                : new DataSampleBuilder<TValue>(time, FromDbValue(reader.GetValue(1)));
            builder.WithValidity(reader.GetBoolean(3))
                .WithStatus(DataSampleStatus.FromPriority(reader.GetByte(4)))
                .WithQuality((DataSampleQuality)reader.GetByte(5))
                .WithUpdatedTime(DateTime.SpecifyKind(reader.GetDateTime(6), DateTimeKind.Utc));
            if (!reader.IsDBNull(7))
            {
                foreach (string tag in reader.GetString(7).Split('\n', StringSplitOptions.RemoveEmptyEntries))
                {
                    int equal = tag.IndexOf('=');
                    if (equal < 0)
                    {
                        builder.WithTag(tag);
                    }
                    else
                    {
                        builder.WithTag(tag.Substring(0, equal), tag.Substring(equal + 1));
                    }
                }
            }
            return builder.Build();
        }

        /// <summary>Writes the validity, missing and snapshot filters of the query (nothing when it is null).</summary>
        protected static void WriteQueryFilters(SqlCommandBuilder builder, TimeSeriesQueryBase query)
        {
            if (query == null)
            {
                return;
            }
            if (query.IsValid.HasValue)
            {
                builder.WriteOperator("AND");
                builder.WriteColumn("IsValid");
                builder.WriteOperator("=");
                builder.WriteParameter("isValid", DbType.Boolean, query.IsValid.Value);
                builder.WriteOperator("AND");
                builder.WriteColumn("IsMissing");
                builder.WriteOperator("=");
                builder.WriteParameter("validIsMissing", DbType.Boolean, false);
            }
            if (query.IsMissing.HasValue)
            {
                builder.WriteOperator("AND");
                builder.WriteColumn("IsMissing");
                builder.WriteOperator("=");
                builder.WriteParameter("isMissing", DbType.Boolean, query.IsMissing.Value);
            }
            if (query.SnapshotTime.HasValue)
            {
                builder.WriteOperator("AND");
                builder.WriteColumn("UpdatedTime");
                builder.WriteOperator("<=");
                builder.WriteParameter("snapshotTime", DbType.DateTime2, query.SnapshotTime.Value);
            }
        }
    }

    /// <summary>
    /// Observed samples in TimeSeriesDataSample{Double|Binary} (InstanceId, time, sample columns), the versions they
    /// replaced in TimeSeriesDataSampleHistory{Double|Binary} (same columns).
    /// </summary>
    public abstract partial class SqlTimeSeriesRepository<TValue> : SqlTimeSeriesRepositoryBase<TValue>, ITimeSeriesRepository<TValue>
    {
        /// <summary>Number of samples read at a time when looking for the sample a snapshot query accepts.</summary>
        private const int SnapshotPageSize = 100;

        protected SqlTimeSeriesRepository(ISiteApplicationInstance application, SqlRepositoryOptionsBase options, string valueTypeName)
            : base(application, options, valueTypeName)
        {
        }

        protected string TableName => "TimeSeriesDataSample" + ValueTypeName;

        protected string HistoryTableName => "TimeSeriesDataSampleHistory" + ValueTypeName;

        /// <summary>The samples of the interval that pass the query's filters, as known at its snapshot time (if any).</summary>
        public async Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, IntervalTimeSeriesQuery query, CancellationToken cancellationToken = default)
        {
            using DbConnection connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
            int? instanceId = await GetInstanceIdAsync(connection, null, dataContainer, timeSeries, false, cancellationToken).ConfigureAwait(false);
            if (!instanceId.HasValue)
            {
                return Array.Empty<DataSample<TValue>>();
            }
            List<DataSample<TValue>> samples;
            if (query.SnapshotTime.HasValue)
            {
                List<DataSample<TValue>> current = await SelectSamplesAsync(connection, null, TableName, "InstanceId", instanceId.Value, query.StartTime, query.EndTime, null, cancellationToken).ConfigureAwait(false);
                samples = (await SnapshotAsync(connection, instanceId.Value, current, query.SnapshotTime.Value, cancellationToken).ConfigureAwait(false)).Where(query.Accepts).ToList();
            }
            else
            {
                samples = await SelectSamplesAsync(connection, null, TableName, "InstanceId", instanceId.Value, query.StartTime, query.EndTime, query, cancellationToken).ConfigureAwait(false);
            }
            return query.IncludeRecordByStatus ? await WithRecordsAsync(connection, instanceId.Value, samples, cancellationToken).ConfigureAwait(false) : samples;
        }

        /// <summary>The sample at the query time that passes its filters, else the nearest one before it (after it with
        /// <see cref="InstantTimeSeriesQuery.AfterTime"/>); null when there is none.</summary>
        public async Task<DataSample<TValue>> GetDataSampleAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, InstantTimeSeriesQuery query, CancellationToken cancellationToken = default)
        {
            using DbConnection connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
            int? instanceId = await GetInstanceIdAsync(connection, null, dataContainer, timeSeries, false, cancellationToken).ConfigureAwait(false);
            if (!instanceId.HasValue)
            {
                return null;
            }
            DataSample<TValue> found = null;
            if (query.SnapshotTime.HasValue)
            {
                DateTime time = query.Time;
                bool inclusive = true;
                while (found == null)
                {
                    List<DataSample<TValue>> page = await SelectNearestAsync(connection, instanceId.Value, time, query.AfterTime, inclusive, SnapshotPageSize, null, cancellationToken).ConfigureAwait(false);
                    found = (await SnapshotAsync(connection, instanceId.Value, page, query.SnapshotTime.Value, cancellationToken).ConfigureAwait(false)).FirstOrDefault(query.Accepts);
                    if (page.Count < SnapshotPageSize)
                    {
                        break;
                    }
                    time = page[page.Count - 1].Time;
                    inclusive = false;
                }
            }
            else
            {
                found = (await SelectNearestAsync(connection, instanceId.Value, query.Time, query.AfterTime, true, 1, query, cancellationToken).ConfigureAwait(false)).FirstOrDefault();
            }
            if (found == null || !query.IncludeRecordByStatus)
            {
                return found;
            }
            return (await WithRecordsAsync(connection, instanceId.Value, new List<DataSample<TValue>> { found }, cancellationToken).ConfigureAwait(false))[0];
        }

        /// <summary>Replaces the rows at the samples' times (the replaced rows go to the history), in one transaction.</summary>
        public async Task<IReadOnlyList<SavedDataSample<TValue>>> SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, IReadOnlyList<DataSample<TValue>> dataSamples, CancellationToken cancellationToken = default)
        {
            if (dataSamples == null || dataSamples.Count == 0)
            {
                return Array.Empty<SavedDataSample<TValue>>();
            }
            using DbConnection connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
            using DbTransaction transaction = await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
            int instanceId = (await GetInstanceIdAsync(connection, transaction, dataContainer, timeSeries, true, cancellationToken).ConfigureAwait(false)).Value;
            IReadOnlyList<SavedDataSample<TValue>> saved = await ReplaceSamplesAsync(connection, transaction, TableName, "InstanceId", instanceId, HistoryTableName, dataSamples, cancellationToken).ConfigureAwait(false);
            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
            return saved;
        }

        /// <summary>Deletes the samples between the times given (and their history with <paramref name="deleteStatusRecords"/>); returns the number of samples deleted.</summary>
        public async Task<int> DeleteDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, DateTime? startTime, DateTime? endTime, bool deleteStatusRecords, CancellationToken cancellationToken = default)
        {
            using DbConnection connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
            int? instanceId = await GetInstanceIdAsync(connection, null, dataContainer, timeSeries, false, cancellationToken).ConfigureAwait(false);
            if (!instanceId.HasValue)
            {
                return 0;
            }
            int count = await DeleteSamplesAsync(connection, null, TableName, "InstanceId", instanceId.Value, startTime, endTime, cancellationToken).ConfigureAwait(false);
            if (deleteStatusRecords)
            {
                await DeleteSamplesAsync(connection, null, HistoryTableName, "InstanceId", instanceId.Value, startTime, endTime, cancellationToken).ConfigureAwait(false);
            }
            return count;
        }

        /// <summary>Deletes the history of the samples between the times given; returns the number of versions deleted.</summary>
        public async Task<int> DeleteStatusRecordsAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, DateTime? startTime, DateTime? endTime, CancellationToken cancellationToken = default)
        {
            using DbConnection connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
            int? instanceId = await GetInstanceIdAsync(connection, null, dataContainer, timeSeries, false, cancellationToken).ConfigureAwait(false);
            return instanceId.HasValue
                ? await DeleteSamplesAsync(connection, null, HistoryTableName, "InstanceId", instanceId.Value, startTime, endTime, cancellationToken).ConfigureAwait(false)
                : 0;
        }

        /// <summary>The first <paramref name="count"/> samples from a time on (back from it unless <paramref name="after"/>), nearest first.</summary>
        private async Task<List<DataSample<TValue>>> SelectNearestAsync(DbConnection connection, int instanceId, DateTime time, bool after, bool inclusive, int count, TimeSeriesQueryBase filters, CancellationToken cancellationToken)
        {
            using SqlCommandBuilder builder = NewBuilder();
            builder.WriteKeyword("SELECT TOP " + count.ToString(System.Globalization.CultureInfo.InvariantCulture));
            builder.Write(SampleColumnList);
            builder.WriteKeyword("FROM");
            builder.WriteTable(TableName);
            builder.WriteKeyword("WHERE");
            WriteKeyAndTimes(builder, "InstanceId", instanceId, null, null);
            builder.WriteOperator("AND");
            builder.WriteColumn("time");
            builder.WriteOperator((after ? ">" : "<") + (inclusive ? "=" : string.Empty));
            builder.WriteParameter("time", DbType.DateTime2, time);
            WriteQueryFilters(builder, filters);
            builder.WriteKeyword("ORDER BY");
            builder.WriteColumn("time");
            builder.WriteKeyword(after ? "ASC" : "DESC");
            using DbCommand command = CreateCommand(connection, null, builder);
            return await ReadSamplesAsync(command, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>The versions of the samples known at the snapshot time, in the same order: a sample updated later gives way
        /// to the last version it replaced that was saved by then, or is left out when there is none.</summary>
        private async Task<List<DataSample<TValue>>> SnapshotAsync(DbConnection connection, int instanceId, List<DataSample<TValue>> current, DateTime snapshotTime, CancellationToken cancellationToken)
        {
            List<DataSample<TValue>> later = current.Where(s => s.UpdatedTime > snapshotTime).ToList();
            if (later.Count == 0)
            {
                return current;
            }
            var filters = new IntervalTimeSeriesQuery(later.Min(s => s.Time), later.Max(s => s.Time)) { SnapshotTime = snapshotTime };
            ILookup<DateTime, DataSample<TValue>> versions = (await SelectSamplesAsync(connection, null, HistoryTableName, "InstanceId", instanceId, filters.StartTime, filters.EndTime, filters, cancellationToken).ConfigureAwait(false))
                .ToLookup(h => h.Time);
            return current
                .Select(s => s.UpdatedTime <= snapshotTime ? s : versions[s.Time].OrderBy(h => h.UpdatedTime).LastOrDefault())
                .Where(s => s != null)
                .ToList();
        }

        /// <summary>Copies of the samples carrying, per status, the last version of each saved with that status.</summary>
        private async Task<List<DataSample<TValue>>> WithRecordsAsync(DbConnection connection, int instanceId, List<DataSample<TValue>> samples, CancellationToken cancellationToken)
        {
            if (samples.Count == 0)
            {
                return samples;
            }
            ILookup<DateTime, DataSample<TValue>> history = (await SelectSamplesAsync(connection, null, HistoryTableName, "InstanceId", instanceId, samples.Min(s => s.Time), samples.Max(s => s.Time), null, cancellationToken).ConfigureAwait(false))
                .ToLookup(h => h.Time);
            return samples.Select(sample =>
            {
                var records = history[sample.Time].Append(sample)
                    .GroupBy(h => h.Status)
                    .ToDictionary(g => g.Key, g => g.OrderBy(h => h.UpdatedTime).Last());
                DataSample<TValue> copy = new DataSampleBuilder<TValue>(sample).Build();
                copy.RecordByStatus = new DataSampleRecordsByStatus<TValue>(records);
                return copy;
            }).ToList();
        }
    }

    public partial class DoubleSqlTimeSeriesRepository : SqlTimeSeriesRepository<double>
    {
        public DoubleSqlTimeSeriesRepository(ISiteApplicationInstance application, IOptions<DoubleSqlTimeSeriesRepositoryOptions> options)
            : base(application, options?.Value ?? new DoubleSqlTimeSeriesRepositoryOptions(), "Double")
        {
        }

        protected override DbType ValueDbType => DbType.Double;

        protected override object ToDbValue(double value) => value;

        protected override double FromDbValue(object value) => Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public partial class BinarySqlTimeSeriesRepository<TValue> : SqlTimeSeriesRepository<TValue>
    {
        private readonly IDataSampleValueBinarySerializer<TValue> serializer;

        public BinarySqlTimeSeriesRepository(ISiteApplicationInstance application, IOptions<BinarySqlTimeSeriesRepositoryOptions> options, IDataSampleValueBinarySerializer<TValue> serializer)
            : base(application, options?.Value ?? new BinarySqlTimeSeriesRepositoryOptions(), "Binary")
        {
            this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        }

        protected override DbType ValueDbType => DbType.Binary;

        protected override object ToDbValue(TValue value) => serializer.Serialize(value);

        protected override TValue FromDbValue(object value) => value is byte[] data ? serializer.Deserialize(data) : default;
    }
}

namespace FendaVia.Em2s.TimeSeries.Sql.ForecastData
{
    public partial class BinarySqlTimeSeriesForecastDataRepositoryOptions : FendaVia.Em2s.TimeSeries.Sql.SqlRepositoryOptionsBase
    {
    }
}

namespace FendaVia.Em2s.TimeSeries.ForecastData.Sql
{
    using FendaVia.Em2s.TimeSeries.Sql;

    public partial class DoubleSqlTimeSeriesForecastDataRepositoryOptions : SqlRepositoryOptionsBase
    {
    }

    /// <summary>Options of the binary forecast repositories as read from the application's configuration.</summary>
    public partial class BinaryTimeSeriesForecastDataRepositoryOptions : SqlRepositoryOptionsBase
    {
    }

    public partial class SqlTimeSeriesForecastDataRepositoryManagerOptions
    {
        public DoubleSqlTimeSeriesForecastDataRepositoryOptions Double { get; set; } = new DoubleSqlTimeSeriesForecastDataRepositoryOptions();

        public FendaVia.Em2s.TimeSeries.Sql.ForecastData.BinarySqlTimeSeriesForecastDataRepositoryOptions Binary { get; set; } = new FendaVia.Em2s.TimeSeries.Sql.ForecastData.BinarySqlTimeSeriesForecastDataRepositoryOptions();
    }

    /// <summary>
    /// Forecasts in TimeSeriesForecast{Double|Binary} (Id, InstanceId, time = forecast time) and their samples in
    /// TimeSeriesForecastDataSample{Double|Binary} (ForecastId, time, sample columns).
    /// </summary>
    public abstract partial class SqlTimeSeriesForecastDataRepository<TValue> : SqlTimeSeriesRepositoryBase<TValue>, ITimeSeriesForecastDataRepository<TValue>
    {
        protected SqlTimeSeriesForecastDataRepository(ISiteApplicationInstance application, SqlRepositoryOptionsBase options, string valueTypeName)
            : base(application, options, valueTypeName)
        {
        }

        protected string ForecastTableName => "TimeSeriesForecast" + ValueTypeName;

        protected string SampleTableName => "TimeSeriesForecastDataSample" + ValueTypeName;

        /// <summary>The forecasts made between the query's times (both included), in time order.</summary>
        public async Task<IReadOnlyList<Forecast>> GetForecastsAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, ForecastIntervalQuery query, CancellationToken cancellationToken = default)
        {
            using DbConnection connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
            int? instanceId = await GetInstanceIdAsync(connection, null, dataContainer, timeSeries, false, cancellationToken).ConfigureAwait(false);
            var result = new List<Forecast>();
            if (!instanceId.HasValue)
            {
                return result;
            }
            using SqlCommandBuilder builder = NewBuilder();
            builder.WriteKeyword("SELECT");
            builder.WriteColumn("time");
            builder.WriteKeyword("FROM");
            builder.WriteTable(ForecastTableName);
            builder.WriteKeyword("WHERE");
            WriteKeyAndTimes(builder, "InstanceId", instanceId.Value, query.StartTime, query.EndTime);
            builder.WriteKeyword("ORDER BY");
            builder.WriteColumn("time");
            using DbCommand command = CreateCommand(connection, null, builder);
            using DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                result.Add(new Forecast(DateTime.SpecifyKind(reader.GetDateTime(0), DateTimeKind.Utc)));
            }
            return result;
        }

        /// <summary>The samples of the forecast made at the query's forecast time, over its interval, that pass its filters.</summary>
        public async Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, TimeSeriesForecastDataIntervalQuery query, CancellationToken cancellationToken = default)
        {
            using DbConnection connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
            int? forecastId = await GetForecastIdAsync(connection, null, dataContainer, timeSeries, query.ForecastTime, false, cancellationToken).ConfigureAwait(false);
            if (!forecastId.HasValue)
            {
                return Array.Empty<DataSample<TValue>>();
            }
            return await SelectSamplesAsync(connection, null, SampleTableName, "ForecastId", forecastId.Value, query.StartTime, query.EndTime, query.Query, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>Saves the samples of a forecast, replacing the forecast's samples at the same times, in one transaction.</summary>
        public async Task<IReadOnlyList<SavedDataSample<TValue>>> SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, ForecastDataSamples<TValue> forecastDataSamples, CancellationToken cancellationToken = default)
        {
            using DbConnection connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
            using DbTransaction transaction = await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
            int forecastId = (await GetForecastIdAsync(connection, transaction, dataContainer, timeSeries, forecastDataSamples.Forecast.Time, true, cancellationToken).ConfigureAwait(false)).Value;
            IReadOnlyList<SavedDataSample<TValue>> saved = forecastDataSamples.DataSamples.Count == 0
                ? Array.Empty<SavedDataSample<TValue>>()
                : await ReplaceSamplesAsync(connection, transaction, SampleTableName, "ForecastId", forecastId, null, forecastDataSamples.DataSamples, cancellationToken).ConfigureAwait(false);
            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
            return saved;
        }

        private async Task<int?> GetForecastIdAsync(DbConnection connection, DbTransaction transaction, TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, DateTime forecastTime, bool create, CancellationToken cancellationToken)
        {
            int? instanceId = await GetInstanceIdAsync(connection, transaction, dataContainer, timeSeries, create, cancellationToken).ConfigureAwait(false);
            if (!instanceId.HasValue)
            {
                return null;
            }
            using SqlCommandBuilder builder = NewBuilder();
            builder.WriteKeyword("SELECT");
            builder.WriteColumn("Id");
            builder.WriteKeyword("FROM");
            builder.WriteTable(ForecastTableName);
            builder.WriteKeyword("WHERE");
            WriteKeyAndTimes(builder, "InstanceId", instanceId.Value, forecastTime, forecastTime);
            var insert = new SqlInsertCommandBuilder(ForecastTableName)
            {
                Values =
                {
                    new SqlColumnValue("InstanceId", DbType.Int32, instanceId.Value),
                    new SqlColumnValue("time", DbType.DateTime2, forecastTime),
                },
            };
            return await FindOrAddIdAsync(connection, transaction, builder, create ? insert : null, cancellationToken).ConfigureAwait(false);
        }
    }

    public partial class DoubleSqlTimeSeriesForecastDataRepository : SqlTimeSeriesForecastDataRepository<double>
    {
        public DoubleSqlTimeSeriesForecastDataRepository(ISiteApplicationInstance application, IOptions<DoubleSqlTimeSeriesForecastDataRepositoryOptions> options)
            : base(application, options?.Value ?? new DoubleSqlTimeSeriesForecastDataRepositoryOptions(), "Double")
        {
        }

        protected override DbType ValueDbType => DbType.Double;

        protected override object ToDbValue(double value) => value;

        protected override double FromDbValue(object value) => Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public partial class BinarySqlTimeSeriesForecastDataRepository<TValue> : SqlTimeSeriesForecastDataRepository<TValue>
    {
        private readonly IDataSampleValueBinarySerializer<TValue> serializer;

        public BinarySqlTimeSeriesForecastDataRepository(ISiteApplicationInstance application, IOptions<FendaVia.Em2s.TimeSeries.Sql.ForecastData.BinarySqlTimeSeriesForecastDataRepositoryOptions> options, IDataSampleValueBinarySerializer<TValue> serializer)
            : base(application, options?.Value ?? new FendaVia.Em2s.TimeSeries.Sql.ForecastData.BinarySqlTimeSeriesForecastDataRepositoryOptions(), "Binary")
        {
            this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        }

        protected override DbType ValueDbType => DbType.Binary;

        protected override object ToDbValue(TValue value) => serializer.Serialize(value);

        protected override TValue FromDbValue(object value) => value is byte[] data ? serializer.Deserialize(data) : default;
    }
}
