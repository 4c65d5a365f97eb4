using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx;

/// <summary>
/// Runs a task when new data arrives in one of the given time series, once <see cref="Delaying"/> has passed
/// (so that the data of one acquisition arrives before the run).
/// </summary>
[DataContract(Namespace = Consts.DataContractNamespace)]
[LocalizableDisplayName(typeof(SystemResourcesUI), "TimeSeriesTrigger")]
public class TimeSeriesTriggerConfiguration
{
    public TimeSeriesTriggerConfiguration()
    {
        TimeSeriesCollection = new EntityCollection<ScalarTimeSeries>();
    }

    /// <summary>
    /// Gets or sets whether new data triggers the task.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "Enable")]
    public bool Enable { get; set; }

    /// <summary>
    /// Gets or sets how long after new data the task runs.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(FendaVia.Influx.Entities.EntitiesResources), "Delaying")]
    public TimeSpan Delaying { get; set; }

    /// <summary>
    /// Gets the time series whose new data triggers the task.
    /// </summary>
    public Collection<ScalarTimeSeries> TimeSeries => TimeSeriesCollection.Collection;

    /// <summary>
    /// References to the time series (the series are entities of the configuration, resolved at load).
    /// </summary>
    [DataMember(Name = nameof(TimeSeries))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "TimeSeries")]
    private EntityCollection<ScalarTimeSeries> TimeSeriesCollection { get; set; }

    /// <summary>
    /// Creates the task trigger watching the time series.
    /// </summary>
    public ITaskTrigger GetTaskTrigger()
    {
        // Null entries are dropped. A null collection gives a trigger watching nothing, which
        // never raises.
        return new NewDataTrigger(TimeSeries?.Where(t => t != null).ToArray() ?? Array.Empty<ScalarTimeSeries>(), Delaying);
    }

    private sealed class NewDataTrigger : ITaskTrigger
    {
        private readonly IReadOnlyList<ScalarTimeSeries> timeSeries;
        private readonly TimeSpan delaying;
        private readonly Dictionary<Guid, DateTime?> lastSampleTimes = new Dictionary<Guid, DateTime?>();
        private readonly object sync = new object();
        private DateTime? changeSeenAt;

        public NewDataTrigger(IReadOnlyList<ScalarTimeSeries> timeSeries, TimeSpan delaying)
        {
            this.timeSeries = timeSeries;
            // A negative delay is treated as zero.
            this.delaying = delaying < TimeSpan.Zero ? TimeSpan.Zero : delaying;
            // Data already present at creation counts as seen, so only later samples raise the
            // trigger.
            Snapshot();
        }

        public bool IsRaised
        {
            get
            {
                // IsRaised and ClearTrigger share lastSampleTimes and changeSeenAt, so both work
                // under the same lock.
                lock (sync)
                {
                    // The delay runs from the first poll that sees a change, not from when the
                    // sample arrived. Further changes during the delay do not restart it.
                    if (changeSeenAt == null && timeSeries.Any(HasNewData))
                    {
                        changeSeenAt = DateTime.UtcNow;
                    }

                    // With a 5-minute delay and a change first seen at 10:00 UTC, the trigger is
                    // raised from 10:05 until cleared.
                    return changeSeenAt != null && DateTime.UtcNow - changeSeenAt.Value >= delaying;
                }
            }
        }

        public bool IsPeriodicTrigger => false;

        public void ClearTrigger()
        {
            lock (sync)
            {
                // Re-snapshotting marks everything that arrived up to now as seen, including
                // samples that came during the delay.
                Snapshot();
                changeSeenAt = null;
            }
        }

        private bool HasNewData(ScalarTimeSeries series)
        {
            // An unknown Id reads as null, so a series with no sample yet is not new data.
            lastSampleTimes.TryGetValue(series.Id, out var known);
            return series.LastDataSampleTime != known;
        }

        private void Snapshot()
        {
            foreach (var series in timeSeries)
            {
                lastSampleTimes[series.Id] = series.LastDataSampleTime;
            }
        }
    }
}
