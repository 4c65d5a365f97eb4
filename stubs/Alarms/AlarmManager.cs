// Stand-in for the Em2s platform's alarm manager (FendaVia.Em2s.Alarms): alarm samples (one per
// raise of an alarm) are rows of the platform's [em2s].[AlarmSample] table; raising, ending and
// acknowledging tell the registered alarm listeners.
using FendaVia.Em2s.Data.Sql;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Bus;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace FendaVia.Em2s.Alarms
{
    public enum AlarmLevel
    {
        Warning = 0,
        Critical = 1,
    }

    /// <summary>Which alarm samples a query returns.</summary>
    public enum AlarmStatusFilter
    {
        /// <summary>Raised and not ended.</summary>
        Active,

        /// <summary>Not ended, or ended but not acknowledged yet.</summary>
        Current,

        /// <summary>Every sample that overlaps the query's period.</summary>
        Previous,

        /// <summary>Ended samples.</summary>
        Archived,
    }

    /// <summary>An alarm definition.</summary>
    public partial interface IAlarm
    {
        Guid Id { get; }

        string Name { get; }

        string Mnemonic { get; }

        LocalizableString GroupName { get; }

        AlarmLevel Level { get; }
    }

    /// <summary>One raise of an alarm, from its start to its end.</summary>
    public partial class AlarmSample
    {
        public AlarmSample(long id, IAlarm alarm, DateTime startTime)
        {
            Id = id;
            Alarm = alarm;
            StartTime = startTime;
        }

        public long Id { get; }

        public IAlarm Alarm { get; }

        public DateTime StartTime { get; }

        public DateTime? EndTime { get; internal set; }

        public DateTime? AcknowledgeTime { get; internal set; }

        public string AcknowledgeUserName { get; internal set; }

        public bool IsAcknowledge => AcknowledgeTime.HasValue;

        public bool IsActive => !EndTime.HasValue;
    }

    public partial class AlarmSampleQuery
    {
        public AlarmStatusFilter Status { get; set; } = AlarmStatusFilter.Current;

        /// <summary>Start of the period (inclusive); no bound when null.</summary>
        public DateTime? StartTime { get; set; }

        /// <summary>End of the period (inclusive); no bound when null.</summary>
        public DateTime? EndTime { get; set; }
    }

    /// <summary>Told when an alarm is raised, ended or acknowledged.</summary>
    public partial interface IAlarmListener
    {
        void Acknowledge(AlarmSample sample, string userName);

        void End(IAlarm alarm);

        void Raise(IAlarm alarm);
    }

    public partial interface IAlarmManager
    {
        AlarmSample[] Get(AlarmSampleQuery query);

        void Acknowledge(AlarmSample sample, string userName);
    }

    /// <summary>
    /// The alarm manager: the alarm samples are the rows of the platform's [em2s].[AlarmSample] table (connection string
    /// <see cref="ConnectionStringName"/>) of the running simulation; the alarms are those of the entity store's series.
    /// </summary>
    public partial class AlarmManager : IAlarmManager
    {
        /// <summary>The name of the connection string of the alarm samples' database.</summary>
        public const string ConnectionStringName = "AlarmRepository";

        private const string Columns = "[Id], [AlarmId], [StartTime], [EndTime], [AcknowledgeTime], [AcknowledgeUserName]";

        private readonly object sync = new object();
        private readonly IEnumerable<IAlarmListener> listeners;
        private readonly IEntityStore entityStore;
        private readonly IConfiguration configuration;

        public AlarmManager(IEnumerable<IAlarmListener> listeners, IEntityStore entityStore, IConfiguration configuration)
        {
            this.listeners = listeners ?? Enumerable.Empty<IAlarmListener>();
            this.entityStore = entityStore;
            this.configuration = configuration;
        }

        /// <summary>Raises the alarm at the given time (UTC); does nothing if it is already raised.</summary>
        public AlarmSample Raise(IAlarm alarm, DateTime startTime)
        {
            ArgumentNullException.ThrowIfNull(alarm);
            AlarmSample sample;
            lock (sync)
            {
                sample = GetActive(alarm);
                if (sample != null)
                {
                    return sample;
                }
                object id = Execute(command =>
                {
                    command.CommandText = "INSERT INTO [em2s].[AlarmSample] ([AlarmId], [SimulationId], [StartTime]) VALUES (@AlarmId, @SimulationId, @StartTime); SELECT SCOPE_IDENTITY();";
                    command.Parameters.Add(new SqlParameter("AlarmId", alarm.Id));
                    command.Parameters.Add(new SqlParameter("SimulationId", SimulationId));
                    command.Parameters.Add(new SqlParameter("StartTime", System.Data.SqlDbType.DateTime) { Value = startTime });
                    return command.ExecuteScalar();
                });
                sample = new AlarmSample(Convert.ToInt64(id, System.Globalization.CultureInfo.InvariantCulture), alarm, startTime);
            }
            foreach (IAlarmListener listener in listeners)
            {
                listener.Raise(alarm);
            }
            return sample;
        }

        /// <summary>Ends the raised sample of the alarm at the given time (UTC), if any.</summary>
        public void End(IAlarm alarm, DateTime endTime)
        {
            ArgumentNullException.ThrowIfNull(alarm);
            lock (sync)
            {
                AlarmSample sample = GetActive(alarm);
                if (sample == null)
                {
                    return;
                }
                sample.EndTime = endTime < sample.StartTime ? sample.StartTime : endTime;
                Execute(command =>
                {
                    command.CommandText = "UPDATE [em2s].[AlarmSample] SET [EndTime] = @EndTime WHERE [Id] = @Id";
                    command.Parameters.Add(new SqlParameter("EndTime", System.Data.SqlDbType.DateTime) { Value = sample.EndTime.Value });
                    command.Parameters.Add(new SqlParameter("Id", sample.Id));
                    return command.ExecuteNonQuery();
                });
            }
            foreach (IAlarmListener listener in listeners)
            {
                listener.End(alarm);
            }
        }

        /// <summary>The samples of the running simulation that match the query, in start order (those of alarms no longer
        /// configured are left out).</summary>
        public AlarmSample[] Get(AlarmSampleQuery query)
        {
            query ??= new AlarmSampleQuery();
            string status = query.Status switch
            {
                AlarmStatusFilter.Active => " AND [EndTime] IS NULL",
                AlarmStatusFilter.Current => " AND ([EndTime] IS NULL OR [AcknowledgeTime] IS NULL)",
                AlarmStatusFilter.Archived => " AND [EndTime] IS NOT NULL",
                _ => string.Empty,
            };
            return Read(command =>
            {
                command.CommandText = $"SELECT {Columns} FROM [em2s].[AlarmSample] WHERE [SimulationId] = @SimulationId{status}"
                    + (query.EndTime.HasValue ? " AND [StartTime] <= @EndTime" : string.Empty)
                    + (query.StartTime.HasValue ? " AND ([EndTime] IS NULL OR [EndTime] >= @StartTime)" : string.Empty)
                    + " ORDER BY [StartTime]";
                command.Parameters.Add(new SqlParameter("SimulationId", SimulationId));
                if (query.EndTime.HasValue)
                {
                    command.Parameters.Add(new SqlParameter("EndTime", System.Data.SqlDbType.DateTime) { Value = query.EndTime.Value });
                }
                if (query.StartTime.HasValue)
                {
                    command.Parameters.Add(new SqlParameter("StartTime", System.Data.SqlDbType.DateTime) { Value = query.StartTime.Value });
                }
            });
        }

        public void Acknowledge(AlarmSample sample, string userName)
        {
            ArgumentNullException.ThrowIfNull(sample);
            lock (sync)
            {
                if (sample.IsAcknowledge)
                {
                    return;
                }
                sample.AcknowledgeTime = DateTimeHelper.UtcNowInSeconds;
                sample.AcknowledgeUserName = userName;
                Execute(command =>
                {
                    command.CommandText = "UPDATE [em2s].[AlarmSample] SET [AcknowledgeTime] = @AcknowledgeTime, [AcknowledgeUserName] = @AcknowledgeUserName WHERE [Id] = @Id";
                    command.Parameters.Add(new SqlParameter("AcknowledgeTime", System.Data.SqlDbType.DateTime) { Value = sample.AcknowledgeTime.Value });
                    command.Parameters.Add(new SqlParameter("AcknowledgeUserName", (object)userName ?? DBNull.Value));
                    command.Parameters.Add(new SqlParameter("Id", sample.Id));
                    return command.ExecuteNonQuery();
                });
            }
            foreach (IAlarmListener listener in listeners)
            {
                listener.Acknowledge(sample, userName);
            }
        }

        private int SimulationId => entityStore?.Simulation?.Id ?? 0;

        private AlarmSample GetActive(IAlarm alarm)
            => Read(command =>
            {
                command.CommandText = $"SELECT {Columns} FROM [em2s].[AlarmSample] WHERE [SimulationId] = @SimulationId AND [AlarmId] = @AlarmId AND [EndTime] IS NULL ORDER BY [StartTime]";
                command.Parameters.Add(new SqlParameter("SimulationId", SimulationId));
                command.Parameters.Add(new SqlParameter("AlarmId", alarm.Id));
            }).FirstOrDefault();

        private AlarmSample[] Read(Action<SqlCommand> prepare)
        {
            Dictionary<Guid, IAlarm> alarms = ((IEnumerable<EntityBase>)entityStore ?? Enumerable.Empty<EntityBase>())
                .OfType<TimeSeries.TimeSeriesBase>().SelectMany(s => s.Alarms).Where(a => a != null)
                .GroupBy(a => a.Id).ToDictionary(g => g.Key, g => (IAlarm)g.First());
            return Execute(command =>
            {
                prepare(command);
                var samples = new List<AlarmSample>();
                using SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    if (!alarms.TryGetValue(reader.GetGuid(1), out IAlarm alarm))
                    {
                        continue;
                    }
                    samples.Add(new AlarmSample(reader.GetInt64(0), alarm, DateTime.SpecifyKind(reader.GetDateTime(2), DateTimeKind.Utc))
                    {
                        EndTime = reader.IsDBNull(3) ? null : DateTime.SpecifyKind(reader.GetDateTime(3), DateTimeKind.Utc),
                        AcknowledgeTime = reader.IsDBNull(4) ? null : DateTime.SpecifyKind(reader.GetDateTime(4), DateTimeKind.Utc),
                        AcknowledgeUserName = reader.IsDBNull(5) ? null : reader.GetString(5),
                    });
                }
                return samples.ToArray();
            });
        }

        private T Execute<T>(Func<SqlCommand, T> action)
        {
            using var connection = new SqlConnection(SqlConfiguration.GetConnectionString(ConnectionStringName, configuration));
            connection.Open();
            using SqlCommand command = connection.CreateCommand();
            return action(command);
        }
    }

    public static class AlarmServiceCollectionExtensions
    {
        /// <summary>Registers the alarm manager and the evaluation of the series' alarms on saved samples (once).</summary>
        public static IServiceCollection AddEm2sAlarms(this IServiceCollection services)
        {
            if (services.Any(d => d.ServiceType == typeof(AlarmManager)))
            {
                return services;
            }
            services.TryAddSingleton<AlarmManager>();
            services.TryAddSingleton<IAlarmManager>(sp => sp.GetRequiredService<AlarmManager>());
            services.TryAddTransient<TimeSeriesAlarmEvaluator>();
            services.AddSingleton(new InternalEventHandlerRegistration(typeof(TimeSeriesAlarmEvaluator), typeof(IScalarTimeSeriesDataSamplesSaved)));
            return services;
        }
    }
}
