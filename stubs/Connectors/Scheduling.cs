// Stand-in for the Em2s platform's scheduler configuration (FendaVia.Em2s.Configuration): when an
// entity (e.g. a data connector) runs, as configured: enabled or not, its options and its
// recurring-period triggers.
using System.Runtime.Serialization;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>The options a scheduled task runs with.</summary>
    public partial class ScheduledTaskOptions
    {
        public bool RunImmediatelyAfterStartup { get; set; }

        public bool AllowConcurrentExecution { get; set; }
    }

    /// <summary>The schedule of a task: enabled or not, its options and triggers.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class SchedulerConfiguration
    {
        [DataMember(Name = "Triggers")]
        private List<TaskTriggerConfiguration> triggers = new List<TaskTriggerConfiguration>();

        [DataMember]
        [ConfigurationPersistable]
        public bool Enable { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        public bool RunImmediatelyAfterStartup { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        public bool AllowConcurrentExecution { get; set; }

        public IList<TaskTriggerConfiguration> Triggers => triggers ??= new List<TaskTriggerConfiguration>();

        public ScheduledTaskOptions BuildOptions()
        {
            return new ScheduledTaskOptions
            {
                RunImmediatelyAfterStartup = RunImmediatelyAfterStartup,
                AllowConcurrentExecution = AllowConcurrentExecution,
            };
        }
    }

    /// <summary>Base of what triggers a scheduled task.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    [KnownType(typeof(ScheduledTaskTriggerConfiguration))]
    public abstract partial class TaskTriggerConfiguration
    {
    }

    /// <summary>Triggers a task at every period.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class ScheduledTaskTriggerConfiguration : TaskTriggerConfiguration
    {
        [DataMember]
        [ConfigurationPersistable]
        public RecurringPeriodConfiguration Period { get; set; }
    }

    /// <summary>Base of the recurring periods (every N seconds, minutes, hours, or daily).</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public abstract partial class RecurringPeriodConfiguration
    {
    }

    /// <summary>Every <see cref="Value"/> seconds.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class SecondRecurringPeriodConfiguration : RecurringPeriodConfiguration
    {
        [DataMember]
        public int Value { get; set; } = 1;
    }

    /// <summary>Every <see cref="Value"/> minutes, <see cref="Offset"/> seconds after the minute.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class MinuteRecurringPeriodConfiguration : RecurringPeriodConfiguration
    {
        [DataMember]
        public int Value { get; set; } = 1;

        [DataMember]
        public int Offset { get; set; }
    }

    /// <summary>Every <see cref="Value"/> hours, <see cref="Offset"/> after the hour.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class HourRecurringPeriodConfiguration : RecurringPeriodConfiguration
    {
        [DataMember]
        public int Value { get; set; } = 1;

        [DataMember]
        public TimeSpan Offset { get; set; }
    }

    /// <summary>Every day, at <see cref="Offset"/> after midnight.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class DailyRecurringPeriodConfiguration : RecurringPeriodConfiguration
    {
        [DataMember]
        public TimeSpan Offset { get; set; }
    }
}

namespace FendaVia.Em2s.Core.Scheduling
{
    /// <summary>Computes the next run times of a recurring period.</summary>
    public static class RecurringPeriodScheduling
    {
        /// <summary>The first time strictly after <paramref name="time"/> at which a task of that period runs.</summary>
        public static DateTime GetNextTime(FendaVia.Em2s.Configuration.RecurringPeriodConfiguration period, DateTime time)
        {
            switch (period)
            {
                case FendaVia.Em2s.Configuration.SecondRecurringPeriodConfiguration s:
                    return Next(time, TimeSpan.FromSeconds(Math.Max(1, s.Value)), TimeSpan.Zero);
                case FendaVia.Em2s.Configuration.MinuteRecurringPeriodConfiguration m:
                    return Next(time, TimeSpan.FromMinutes(Math.Max(1, m.Value)), TimeSpan.FromSeconds(m.Offset));
                case FendaVia.Em2s.Configuration.HourRecurringPeriodConfiguration h:
                    return Next(time, TimeSpan.FromHours(Math.Max(1, h.Value)), h.Offset);
                case FendaVia.Em2s.Configuration.DailyRecurringPeriodConfiguration d:
                    return Next(time, TimeSpan.FromDays(1), d.Offset);
                default:
                    throw new InvalidOperationException("Unsupported recurring period configuration " + period?.GetType().FullName);
            }
        }

        private static DateTime Next(DateTime time, TimeSpan period, TimeSpan offset)
        {
            long ticks = time.Ticks - offset.Ticks;
            long next = (ticks / period.Ticks + 1) * period.Ticks + offset.Ticks;
            return new DateTime(next, time.Kind);
        }
    }
}
