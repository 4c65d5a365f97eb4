// Stand-in for the Em2s platform's alarm manager (FendaVia.Em2s.Alarms): alarm samples (one per
// raise of an alarm) are kept in memory; raising, ending and acknowledging tell the registered
// alarm listeners.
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

    public partial class AlarmManager : IAlarmManager
    {
        private readonly object sync = new object();
        private readonly List<AlarmSample> samples = new List<AlarmSample>();
        private readonly IEnumerable<IAlarmListener> listeners;
        private long lastId;

        public AlarmManager(IEnumerable<IAlarmListener> listeners = null)
        {
            this.listeners = listeners ?? Enumerable.Empty<IAlarmListener>();
        }

        /// <summary>Raises the alarm at the given time (UTC); does nothing if it is already raised.</summary>
        public AlarmSample Raise(IAlarm alarm, DateTime startTime)
        {
            ArgumentNullException.ThrowIfNull(alarm);
            AlarmSample sample;
            lock (sync)
            {
                sample = samples.FirstOrDefault(s => s.IsActive && s.Alarm.Id == alarm.Id);
                if (sample != null)
                {
                    return sample;
                }
                sample = new AlarmSample(++lastId, alarm, startTime);
                samples.Add(sample);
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
                AlarmSample sample = samples.FirstOrDefault(s => s.IsActive && s.Alarm.Id == alarm.Id);
                if (sample == null)
                {
                    return;
                }
                sample.EndTime = endTime < sample.StartTime ? sample.StartTime : endTime;
            }
            foreach (IAlarmListener listener in listeners)
            {
                listener.End(alarm);
            }
        }

        public AlarmSample[] Get(AlarmSampleQuery query)
        {
            query ??= new AlarmSampleQuery();
            lock (sync)
            {
                return samples
                    .Where(sample => MatchesStatus(sample, query.Status))
                    .Where(sample => !query.EndTime.HasValue || sample.StartTime <= query.EndTime.Value)
                    .Where(sample => !query.StartTime.HasValue || !sample.EndTime.HasValue || sample.EndTime.Value >= query.StartTime.Value)
                    .OrderBy(sample => sample.StartTime)
                    .ToArray();
            }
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
                sample.AcknowledgeTime = DateTime.UtcNow;
                sample.AcknowledgeUserName = userName;
            }
            foreach (IAlarmListener listener in listeners)
            {
                listener.Acknowledge(sample, userName);
            }
        }

        private static bool MatchesStatus(AlarmSample sample, AlarmStatusFilter status)
        {
            switch (status)
            {
                case AlarmStatusFilter.Active:
                    return sample.IsActive;
                case AlarmStatusFilter.Current:
                    return sample.IsActive || !sample.IsAcknowledge;
                case AlarmStatusFilter.Archived:
                    return !sample.IsActive;
                default:
                    return true;
            }
        }
    }

    public static class AlarmServiceCollectionExtensions
    {
        /// <summary>Registers the in-memory alarm manager (once).</summary>
        public static IServiceCollection AddEm2sAlarms(this IServiceCollection services)
        {
            services.TryAddSingleton<AlarmManager>();
            services.TryAddSingleton<IAlarmManager>(sp => sp.GetRequiredService<AlarmManager>());
            return services;
        }
    }
}
