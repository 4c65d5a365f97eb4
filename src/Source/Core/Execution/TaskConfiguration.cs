using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendaVia.Em2s;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Configuration of tasks
    /// </summary>
    public class TaskConfiguration
    {
        /// <summary>
        /// Default constructor for <see cref="TaskConfiguration"/>
        /// </summary>
        public TaskConfiguration()
        {
            Triggers = new Collection<ITaskTrigger>();
            AllowConcurrentExecution = false;
            RunImmediatelyAfterStartup = false;
            // By default, periodic runs missed while the task could not run are dropped rather
            // than replayed (see ClearScheduledTrigger).
            SkipNonExecutedPeriodicActions = true;
            IsUserSchedulable = false;
            DisplayTraceOfStartAndEnd = true;
            IsHidden = false;
        }

        /// <summary>
        /// Builds an instance of <see cref="TaskConfiguration"/> from a specified trigger <paramref name="period"/>
        /// </summary>
        /// <param name="period">Trigger period automatically appended to the created configuration</param>
        public TaskConfiguration(TimeSpan period) : this()
        {
            // With a zero offset, the due times fall exactly on the rounded period boundaries.
            Triggers.Add(new ScheduledTrigger(period, TimeSpan.Zero));
        }

        /// <summary>
        /// Builds an instance of <see cref="TaskConfiguration"/> from a specified trigger <paramref name="period"/>
        /// </summary>
        /// <param name="period">Trigger period see <see cref="PeriodSpan"/> structure definition</param>
        public TaskConfiguration(PeriodSpan period) : this()
        {
            Triggers.Add(new ScheduledTrigger(period.TimeSpan, period.Offset));
        }

        /// <summary>
        /// Builds an instance of <see cref="TaskConfiguration"/> from a specified <see cref="InfluxSchedulerConfiguration"/>
        /// </summary>
        /// <param name="scheduler">Scheduler configuration needed to create the <see cref="TaskConfiguration"/></param>
        public TaskConfiguration(InfluxSchedulerConfiguration scheduler) : this(scheduler.Period)
        {
        }

        /// <summary>
        /// Builds an instance of <see cref="TaskConfiguration"/> a list of triggers provided using the params parameters
        /// </summary>
        /// <param name="triggers">List of triggers</param>
        public TaskConfiguration(params ITaskTrigger[] triggers) : this()
        {
            Triggers.AddRange(triggers);
        }

        /// <summary>
        /// List of triggers used in order to control a task execution
        /// </summary>
        public Collection<ITaskTrigger> Triggers { get; private set; }

        /// <summary>
        /// If true the translated task might be run concurrently in several
        /// tasks, if false it won't be run concurrently in several tasks
        /// </summary>
        public bool AllowConcurrentExecution { get; set; }

        /// <summary>
        /// Schedules the execution of the task immediately after the startup.
        /// </summary>
        public bool RunImmediatelyAfterStartup { get; set; }

        /// <summary>
        /// Skip non executed actions
        /// </summary>
        public bool SkipNonExecutedPeriodicActions { get; set; }

        /// <summary>
        /// Indicates the can be manually scheduled by the user
        /// </summary>
        public bool IsUserSchedulable { get; set; }

        /// <summary>
        /// Indicates if the task is hidden.
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// Indicates if the task edits a trace message at its start and end.
        /// </summary>
        public bool DisplayTraceOfStartAndEnd { get; set; }

        /// <summary>
        /// Appends a new trigger by specifying the period
        /// </summary>
        /// <param name="period"></param>
        public void AppendTrigger(PeriodSpan period)
        {
            Triggers.Add(new ScheduledTrigger(period.TimeSpan, period.Offset));
        }

        /// <summary>
        /// When skipping is on, each scheduled trigger restarts from the current time, so missed
        /// periods are not caught up. Trigger types other than ScheduledTrigger are left untouched.
        /// </summary>
        internal void ClearScheduledTrigger()
        {
            if (SkipNonExecutedPeriodicActions)
            {
                Triggers.OfType<ScheduledTrigger>().ForEach(t => t.ClearTrigger());
            }
        }

        /// <summary>
        /// Periodic trigger due once per period, optionally shifted by a zero time. The first due
        /// time is fixed at construction, not on first poll.
        /// </summary>
        private class ScheduledTrigger : ITaskTrigger
        {
            private readonly TimeSpan zeroTime;
            private readonly TimeSpan period;
            private DateTime nextExecutionTime;

            public ScheduledTrigger(TimeSpan period, TimeSpan zeroTime)
            {
                this.period = period;
                this.zeroTime = zeroTime;
                UpdateNextExecutionTime();
            }

            public bool IsRaised
            {
                // Compares against local time. It stays raised until ClearTrigger moves the due
                // time forward.
                get { return nextExecutionTime <= DateTime.Now; }
            }
            
            public bool IsPeriodicTrigger
            {
                get { return true; }
            }

            public void ClearTrigger()
            {
                UpdateNextExecutionTime();
            }

            private void UpdateNextExecutionTime()
            {
                UpdateNextExecutionTime(DateTime.Now);
            }

            private void UpdateNextExecutionTime(DateTime time)
            {
                // Due times are built from the rounded time plus one full period, so the trigger
                // never fires within the current period. For example, if RoundDate turns 10:40
                // into 10:00 with a one-hour period, the next run is at 11:00.
                DateTime rounded = time.RoundDate(period);

                if (zeroTime == TimeSpan.Zero)
                {
                    nextExecutionTime = rounded + period;
                }
                else
                {
                    // The zero time wraps modulo the period. With a one-hour period and 1 h 15
                    // min, the delta is 15 min, giving 11:15 in the example above. The period must
                    // be non-zero here, or the modulo throws DivideByZeroException.
                    TimeSpan delta = TimeSpan.FromTicks(zeroTime.Ticks % period.Ticks);    // Specified zero time will shift the computed time
                    nextExecutionTime = rounded + delta + period;
                }
            }
        }
    }
}
