/*
 * Copies changed ranges of scalar source time series into one or more destination series, stamping
 * each copied sample with the status of its copy. The constructor flattens the copies into a
 * lookup keyed by source. RegisterDependenciesTracker must run before Execute. Execute reads this
 * task's pending changes from the tracker, writes each changed range to every destination of that
 * source, and then commits the change set.
 */
using FendaVia.Em2s;
using System;
using System.Collections.Generic;
using System.Linq;

using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.TimeSeries;

/// <summary>
/// Task in charge of synchronizing scalar time series: a source time series is copied in several destination time series.
/// </summary>
internal class ScalarTimeSeriesCopyTask : Execution.ITask
{
  public ScalarTimeSeriesCopyTask(IEnumerable<ScalarTimeSeriesCopy> copies)
  {
    // Each mapping takes the status of the copy that holds it. A source listed in several copies
    // ends up with all its destinations under one lookup key.
    this.mappings = copies.SelectMany(x => x.Mappings,
                                      (copy, mapping) => new ScalarTimeSeriesMapping
                                      {
                                        Status = copy.Status,
                                        Source = mapping.Source,
                                        Destination = mapping.Destination
                                      })
                          .ToLookup(x => x.Source);
  }

  public void RegisterDependenciesTracker(ITimeSeriesTrackerManager tracker)
  {
    IEnumerable<ScalarTimeSeries> sourceTimeSeries = this.mappings.Select(x => x.Key);
    this.tracker = tracker;
    // Each distinct source is registered under this task's id, and the same id later retrieves and
    // commits this task's change set.
    this.tracker.RegisterDependencies(this.taskTrackingId, sourceTimeSeries);
    this.isTrackingRegistered = true;
  }

  public void Execute(IInfluxTaskExecutionContext context)
  {
    if (!this.isTrackingRegistered)
    {
      throw new InvalidOperationException("Dependencies tracking has not been registered for time series synchronization task");
    }

    TimeSeriesTrackerChangeSet changeSet = this.tracker.GetChanges(this.taskTrackingId);
    foreach (TimeSeriesTrackerChange change in changeSet.Changes)
    {
      var sourceTimeSeries = (ScalarTimeSeries)change.TimeSeries;
      var groups = this.mappings[sourceTimeSeries];

      DataSample<double>[] dataSamples = sourceTimeSeries.GetDataSamples(change.StartTime, change.EndTime);
      foreach (ScalarTimeSeriesMapping mapping in groups)
      {
        // Samples are duplicated with the mapping's status in place of their own. A source with no
        // mapping gives an empty group, so nothing is written for it.
        mapping.Destination.SaveDataSamples(dataSamples.Select(x => x.DuplicateWithStatus(mapping.Status))
                                                       .ToReadOnlyCollection());
      }
    }

    // The commit happens only after every destination has been saved, so if a save throws, the
    // change set is left uncommitted.
    this.tracker.CommitChangeSet(changeSet);
  }

  private class ScalarTimeSeriesMapping
  {
    public DataSampleStatus Status { get; set; }

    public ScalarTimeSeries Source { get; set; }

    public ScalarTimeSeries Destination { get; set; }
  }

  private readonly ILookup<ScalarTimeSeries, ScalarTimeSeriesMapping> mappings = null;
  private readonly Guid taskTrackingId = Guid.NewGuid();
  private bool isTrackingRegistered = false;
  private ITimeSeriesTrackerManager tracker = null;
}
