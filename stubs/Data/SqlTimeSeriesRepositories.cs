// Stand-in for the Em2s platform's SQL time-series repositories (FendaVia.Em2s.TimeSeries.Sql and
// .ForecastData.Sql): samples of a series instance (series x data container) in SQL Server tables,
// double values in a float column, other values as bytes through a binary serializer.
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

        Task SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, IReadOnlyList<DataSample<TValue>> dataSamples, CancellationToken cancellationToken = default);

        Task<int> DeleteDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, DateTime? startTime, DateTime? endTime, CancellationToken cancellationToken = default);
    }

    /// <summary>Stores the forecast samples of the series of one value type.</summary>
    public partial interface ITimeSeriesForecastDataRepository<TValue>
    {
        Task<IReadOnlyList<Forecast>> GetForecastsAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, ForecastIntervalQuery query, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, TimeSeriesForecastDataIntervalQuery query, CancellationToken cancellationToken = default);

        Task SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, ForecastDataSamples<TValue> forecastDataSamples, CancellationToken cancellationToken = default);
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

        protected DbCommand CreateCommand(DbConnection connection, SqlCommandBuilder builder)
        {
            DbCommand command = builder.Build();
            command.Connection = connection;
            command.CommandTimeout = Options.CommandTimeout > 0 ? Options.CommandTimeout : connection.ConnectionTimeout;
            return command;
        }

        protected SqlCommandBuilder NewBuilder() => new SqlCommandBuilder(provider);

        /// <summary>Replaces the row of <paramref name="keyColumn"/> = <paramref name="key"/> at the sample's time
        /// (delete then insert, in the given transaction).</summary>
        protected async Task ReplaceSampleAsync(DbConnection connection, DbTransaction transaction, string table, string keyColumn, int key, DataSample<TValue> sample, CancellationToken cancellationToken)
        {
            using (SqlCommandBuilder builder = NewBuilder())
            {
                builder.WriteKeyword("DELETE FROM");
                builder.WriteTable(table);
                builder.WriteKeyword("WHERE");
                builder.WriteColumn(keyColumn);
                builder.WriteOperator("=");
                builder.WriteParameter("key", DbType.Int32, key);
                builder.WriteOperator("AND");
                builder.WriteColumn("time");
                builder.WriteOperator("=");
                builder.WriteParameter("time", DbType.DateTime2, sample.Time);
                using DbCommand delete = CreateCommand(connection, builder);
                delete.Transaction = transaction;
                await delete.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
            var insert = new SqlInsertCommandBuilder(table);
            insert.Values.Add(new SqlColumnValue(keyColumn, DbType.Int32, key));
            foreach (SqlColumnValue column in SampleColumns(sample))
            {
                insert.Values.Add(column);
            }
            using DbCommand command = insert.Build(SqlClientFactory.Instance, true);
            command.Connection = connection;
            command.Transaction = transaction;
            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }


        /// <summary>The id of the series instance in the container; created when <paramref name="create"/> is set.</summary>
        protected async Task<int?> GetInstanceIdAsync(DbConnection connection, TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, bool create, CancellationToken cancellationToken)
        {
            int containerId = dataContainer?.Id ?? TimeSeriesDataContainer.DefaultId;
            using (SqlCommandBuilder builder = NewBuilder())
            {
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
                using DbCommand command = CreateCommand(connection, builder);
                object id = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
                if (id != null && id is not DBNull)
                {
                    return Convert.ToInt32(id, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            if (!create)
            {
                return null;
            }
            var insert = new SqlInsertCommandBuilder(InstanceTableName)
            {
                Values =
                {
                    new SqlColumnValue("TimeSeriesId", DbType.Guid, timeSeries.Id),
                    new SqlColumnValue("DataContainerId", DbType.Int32, containerId),
                },
            };
            using DbCommand insertCommand = insert.Build(provider);
            insertCommand.Connection = connection;
            return Convert.ToInt32(await insertCommand.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false), System.Globalization.CultureInfo.InvariantCulture);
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

        protected const string SampleColumnList = "[time], [Value], [IsMissing], [IsValid], [Status], [Quality], [UpdatedTime], [Tags]";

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

        protected static void WriteQueryFilters(SqlCommandBuilder builder, TimeSeriesQueryBase query, string alias)
        {
            if (query.IsValid.HasValue)
            {
                builder.WriteOperator("AND");
                builder.WriteColumn("IsValid", alias);
                builder.WriteOperator("=");
                builder.WriteParameter("isValid", DbType.Boolean, query.IsValid.Value);
                builder.WriteOperator("AND");
                builder.WriteColumn("IsMissing", alias);
                builder.WriteOperator("=");
                builder.WriteParameter("validIsMissing", DbType.Boolean, false);
            }
            if (query.IsMissing.HasValue)
            {
                builder.WriteOperator("AND");
                builder.WriteColumn("IsMissing", alias);
                builder.WriteOperator("=");
                builder.WriteParameter("isMissing", DbType.Boolean, query.IsMissing.Value);
            }
            if (query.SnapshotTime.HasValue)
            {
                builder.WriteOperator("AND");
                builder.WriteColumn("UpdatedTime", alias);
                builder.WriteOperator("<=");
                builder.WriteParameter("snapshotTime", DbType.DateTime2, query.SnapshotTime.Value);
            }
        }
    }

    /// <summary>Observed samples in TimeSeriesDataSample{Double|Binary} (InstanceId, time, sample columns).</summary>
    public abstract partial class SqlTimeSeriesRepository<TValue> : SqlTimeSeriesRepositoryBase<TValue>, ITimeSeriesRepository<TValue>
    {
        protected SqlTimeSeriesRepository(ISiteApplicationInstance application, SqlRepositoryOptionsBase options, string valueTypeName)
            : base(application, options, valueTypeName)
        {
        }

        protected string TableName => "TimeSeriesDataSample" + ValueTypeName;

        public async Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, IntervalTimeSeriesQuery query, CancellationToken cancellationToken = default)
        {
            using DbConnection connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
            int? instanceId = await GetInstanceIdAsync(connection, dataContainer, timeSeries, false, cancellationToken).ConfigureAwait(false);
            var result = new List<DataSample<TValue>>();
            if (!instanceId.HasValue)
            {
                return result;
            }
            using SqlCommandBuilder builder = NewBuilder();
            builder.WriteKeyword("SELECT");
            builder.Write(SampleColumnList);
            builder.WriteKeyword("FROM");
            builder.WriteTable(TableName);
            builder.WriteKeyword("WHERE");
            builder.WriteColumn("InstanceId");
            builder.WriteOperator("=");
            builder.WriteParameter("instanceId", DbType.Int32, instanceId.Value);
            builder.WriteOperator("AND");
            builder.WriteColumn("time");
            builder.WriteOperator(">=");
            builder.WriteParameter("startTime", DbType.DateTime2, query.StartTime);
            builder.WriteOperator("AND");
            builder.WriteColumn("time");
            builder.WriteOperator("<=");
            builder.WriteParameter("endTime", DbType.DateTime2, query.EndTime);
            WriteQueryFilters(builder, query, null);
            builder.WriteKeyword("ORDER BY");
            builder.WriteColumn("time");
            using DbCommand command = CreateCommand(connection, builder);
            using DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                result.Add(ReadSample(reader));
            }
            return result;
        }

        public async Task<DataSample<TValue>> GetDataSampleAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, InstantTimeSeriesQuery query, CancellationToken cancellationToken = default)
        {
            using DbConnection connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
            int? instanceId = await GetInstanceIdAsync(connection, dataContainer, timeSeries, false, cancellationToken).ConfigureAwait(false);
            if (!instanceId.HasValue)
            {
                return null;
            }
            using SqlCommandBuilder builder = NewBuilder();
            builder.WriteKeyword("SELECT TOP 1");
            builder.Write(SampleColumnList);
            builder.WriteKeyword("FROM");
            builder.WriteTable(TableName);
            builder.WriteKeyword("WHERE");
            builder.WriteColumn("InstanceId");
            builder.WriteOperator("=");
            builder.WriteParameter("instanceId", DbType.Int32, instanceId.Value);
            builder.WriteOperator("AND");
            builder.WriteColumn("time");
            builder.WriteOperator(query.AfterTime ? ">=" : "<=");
            builder.WriteParameter("time", DbType.DateTime2, query.Time);
            WriteQueryFilters(builder, query, null);
            builder.WriteKeyword("ORDER BY");
            builder.WriteColumn("time");
            builder.WriteKeyword(query.AfterTime ? "ASC" : "DESC");
            using DbCommand command = CreateCommand(connection, builder);
            using DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            return await reader.ReadAsync(cancellationToken).ConfigureAwait(false) ? ReadSample(reader) : null;
        }

        /// <summary>Replaces the rows at the samples' times (delete then insert, in one transaction).</summary>
        public async Task SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, IReadOnlyList<DataSample<TValue>> dataSamples, CancellationToken cancellationToken = default)
        {
            if (dataSamples == null || dataSamples.Count == 0)
            {
                return;
            }
            using DbConnection connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
            int instanceId = (await GetInstanceIdAsync(connection, dataContainer, timeSeries, true, cancellationToken).ConfigureAwait(false)).Value;
            using DbTransaction transaction = await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
            foreach (DataSample<TValue> sample in dataSamples)
            {
                await ReplaceSampleAsync(connection, transaction, TableName, "InstanceId", instanceId, sample, cancellationToken).ConfigureAwait(false);
            }
            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<int> DeleteDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, DateTime? startTime, DateTime? endTime, CancellationToken cancellationToken = default)
        {
            using DbConnection connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
            int? instanceId = await GetInstanceIdAsync(connection, dataContainer, timeSeries, false, cancellationToken).ConfigureAwait(false);
            if (!instanceId.HasValue)
            {
                return 0;
            }
            using SqlCommandBuilder builder = NewBuilder();
            builder.WriteKeyword("DELETE FROM");
            builder.WriteTable(TableName);
            builder.WriteKeyword("WHERE");
            builder.WriteColumn("InstanceId");
            builder.WriteOperator("=");
            builder.WriteParameter("instanceId", DbType.Int32, instanceId.Value);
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
            using DbCommand command = CreateCommand(connection, builder);
            return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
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

        public async Task<IReadOnlyList<Forecast>> GetForecastsAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, ForecastIntervalQuery query, CancellationToken cancellationToken = default)
        {
            using DbConnection connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
            int? instanceId = await GetInstanceIdAsync(connection, dataContainer, timeSeries, false, cancellationToken).ConfigureAwait(false);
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
            builder.WriteColumn("InstanceId");
            builder.WriteOperator("=");
            builder.WriteParameter("instanceId", DbType.Int32, instanceId.Value);
            builder.WriteOperator("AND");
            builder.WriteColumn("time");
            builder.WriteOperator("BETWEEN");
            builder.WriteParameter("startTime", DbType.DateTime2, query.StartTime);
            builder.WriteOperator("AND");
            builder.WriteParameter("endTime", DbType.DateTime2, query.EndTime);
            builder.WriteKeyword("ORDER BY");
            builder.WriteColumn("time");
            using DbCommand command = CreateCommand(connection, builder);
            using DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                result.Add(new Forecast(DateTime.SpecifyKind(reader.GetDateTime(0), DateTimeKind.Utc)));
            }
            return result;
        }

        public async Task<IReadOnlyList<DataSample<TValue>>> GetDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, TimeSeriesForecastDataIntervalQuery query, CancellationToken cancellationToken = default)
        {
            using DbConnection connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
            var result = new List<DataSample<TValue>>();
            int? forecastId = await GetForecastIdAsync(connection, null, dataContainer, timeSeries, query.ForecastTime, false, cancellationToken).ConfigureAwait(false);
            if (!forecastId.HasValue)
            {
                return result;
            }
            using SqlCommandBuilder builder = NewBuilder();
            builder.WriteKeyword("SELECT");
            builder.Write(SampleColumnList);
            builder.WriteKeyword("FROM");
            builder.WriteTable(SampleTableName);
            builder.WriteKeyword("WHERE");
            builder.WriteColumn("ForecastId");
            builder.WriteOperator("=");
            builder.WriteParameter("forecastId", DbType.Int32, forecastId.Value);
            builder.WriteOperator("AND");
            builder.WriteColumn("time");
            builder.WriteOperator("BETWEEN");
            builder.WriteParameter("startTime", DbType.DateTime2, query.StartTime);
            builder.WriteOperator("AND");
            builder.WriteParameter("endTime", DbType.DateTime2, query.EndTime);
            WriteQueryFilters(builder, query.Query, null);
            builder.WriteKeyword("ORDER BY");
            builder.WriteColumn("time");
            using DbCommand command = CreateCommand(connection, builder);
            using DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                result.Add(ReadSample(reader));
            }
            return result;
        }

        /// <summary>Saves the samples of a forecast, replacing the forecast's samples at the same times.</summary>
        public async Task SaveDataSamplesAsync(TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, ForecastDataSamples<TValue> forecastDataSamples, CancellationToken cancellationToken = default)
        {
            using DbConnection connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
            using DbTransaction transaction = await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
            int forecastId = (await GetForecastIdAsync(connection, transaction, dataContainer, timeSeries, forecastDataSamples.Forecast.Time, true, cancellationToken).ConfigureAwait(false)).Value;
            foreach (DataSample<TValue> sample in forecastDataSamples.DataSamples)
            {
                await ReplaceSampleAsync(connection, transaction, SampleTableName, "ForecastId", forecastId, sample, cancellationToken).ConfigureAwait(false);
            }
            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        }

        private async Task<int?> GetForecastIdAsync(DbConnection connection, DbTransaction transaction, TimeSeriesDataContainer dataContainer, ITimeSeries timeSeries, DateTime forecastTime, bool create, CancellationToken cancellationToken)
        {
            int? instanceId = await GetInstanceIdAsync(connection, dataContainer, timeSeries, create, cancellationToken).ConfigureAwait(false);
            if (!instanceId.HasValue)
            {
                return null;
            }
            using (SqlCommandBuilder builder = NewBuilder())
            {
                builder.WriteKeyword("SELECT");
                builder.WriteColumn("Id");
                builder.WriteKeyword("FROM");
                builder.WriteTable(ForecastTableName);
                builder.WriteKeyword("WHERE");
                builder.WriteColumn("InstanceId");
                builder.WriteOperator("=");
                builder.WriteParameter("instanceId", DbType.Int32, instanceId.Value);
                builder.WriteOperator("AND");
                builder.WriteColumn("time");
                builder.WriteOperator("=");
                builder.WriteParameter("forecastTime", DbType.DateTime2, forecastTime);
                using DbCommand command = CreateCommand(connection, builder);
                command.Transaction = transaction;
                object id = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
                if (id != null && id is not DBNull)
                {
                    return Convert.ToInt32(id, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            if (!create)
            {
                return null;
            }
            var insert = new SqlInsertCommandBuilder(ForecastTableName)
            {
                Values =
                {
                    new SqlColumnValue("InstanceId", DbType.Int32, instanceId.Value),
                    new SqlColumnValue("time", DbType.DateTime2, forecastTime),
                },
            };
            using DbCommand insertCommand = insert.Build(SqlClientFactory.Instance);
            insertCommand.Connection = connection;
            insertCommand.Transaction = transaction;
            return Convert.ToInt32(await insertCommand.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false), System.Globalization.CultureInfo.InvariantCulture);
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
