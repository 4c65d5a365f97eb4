/*
 * Runs ForecastAggregationModel instances as a task, driven by changes a time-series tracker
 * reports on their input series. RegisterTrackerDepencies groups the models by input series and
 * registers those series under SchedulerId. It must run before Execute, whose lookups rely on the
 * dictionary it builds. Execute reads the pending change set and merges each changed period into
 * one compute period per affected model. It then runs those models in turn, each under its own
 * progress subtask, and commits the change set only after every run has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using System.Diagnostics;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Entities
{
    public class ForecastAggregationScheduler : ITask
    {
        #region logging

        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        #endregion

        /// <summary>
        /// The same id is used to register, read and commit tracker changes, which ties them to
        /// this scheduler.
        /// </summary>
        internal Guid SchedulerId = new Guid("F26EFA39-A488-4872-BDC5-3044AE5557D7");
        private readonly ITimeSeriesTrackerManager tracker;
        private readonly ForecastAggregationModel[] models;
        private Dictionary<ScalarTimeSeries, List<ForecastAggregationModel>> dependencies = new Dictionary<ScalarTimeSeries, List<ForecastAggregationModel>>();

        /// <summary>
        /// Create a forecast aggregation task
        /// </summary>
        /// <param name="tracker"> allow to read and subscribe to modification dependencies</param>
        /// <param name="models"> list of ForecastAggregation to run</param>
        public ForecastAggregationScheduler(ITimeSeriesTrackerManager tracker, ForecastAggregationModel[] models) 
        {
            this.tracker = tracker;
            this.models = models;
        }

        public void Execute(IInfluxTaskExecutionContext context)
        {
            TimeSeriesTrackerChangeSet changes = tracker.GetChanges(SchedulerId);
            try
            {
                if (changes.Changes.Count > 0)
                {
                    List<ModelsToRun> modelsToRun = GetModelsToRun(changes);
                    // All subtasks are created up front with equal weight before any model runs.
                    modelsToRun.ForEach(m => context.Progress.CreateSubTask(m.Model.Name, 1.0));
                    foreach (var modelToRun in modelsToRun)
                    {
                        context.CancellationToken.ThrowIfCancellationRequested();

                        var startTime = modelToRun.ComputePeriod.Value.StartTime;
                        var endTime = modelToRun.ComputePeriod.Value.EndTime;

                        TraceSource.TraceVerbose(EntitiesResources.StartForecastAggregationModels, startTime, endTime);
                        // Subtasks are looked up by model name, so two models with the same name
                        // among those to run make Single throw.
                        var task = context.Progress.SubTasks.Single(t => t.Name == modelToRun.Model.Name);
                        modelToRun.Model.ExecuteModelAndSaveExecutionAndFaultTimeSeries(context, task, startTime, endTime, (c, t, s, e) => modelToRun.Model.Execute(c, t, s, e));
                        task.ReportEnd();
                        TraceSource.TraceVerbose(EntitiesResources.EndOfExternalModelRun, modelToRun.Model.Name);
                    }
                    TraceSource.TraceVerbose(EntitiesResources.EndForecastAggregationModels);
                }
                // Reached only when no model threw, including on cancellation; an empty change set
                // is committed as well.
                tracker.CommitChangeSet(changes);
            }
            finally
            {
                // Progress is ended even when a model fails or the run is cancelled.
                context.Progress.ReportEnd();
            }
        }

        internal void RegisterTrackerDepencies()
        {
            // Models reading the same input series share one key, so a change to that series
            // reaches all of them.
            this.dependencies = models.GroupBy(m => m.InputTimeSeries).Select(g => new { TimeSeries = g.Key, Models = g.ToList() })
                .ToDictionary(i => i.TimeSeries, i => i.Models);
            this.tracker.RegisterDependencies(SchedulerId, dependencies.Keys, true);
        }

        private List<ModelsToRun> GetModelsToRun(TimeSeriesTrackerChangeSet changeset)
        {
            // Keyed by model Id, so duplicate ids throw here; every model gets an entry, even one
            // with no change.
            var runByModelGuid = models.ToDictionary(m => m.Id, m => new ModelsToRun(m));
            foreach (var change in changeset.Changes)
            {
                // Each change must be on a ScalarTimeSeries registered earlier; otherwise the cast
                // or the dictionary lookup throws.
                dependencies[(ScalarTimeSeries)change.TimeSeries].ForEach(m => runByModelGuid[m.Id].AddPeriod(change.StartTime, change.EndTime));
            }

            // Models whose inputs did not change never received a period and are dropped.
            return runByModelGuid.Values.Where(m => m.ComputePeriod != null).ToList();
        }

        private class ModelsToRun
        {
            public ModelsToRun(ForecastAggregationModel model)
            {
                Model = model;
            }

            public ForecastAggregationModel Model { get; private set; }

            public InfluxPeriodInterval? ComputePeriod { get; private set; }

            public void AddPeriod(DateTime startTime, DateTime endTime)
            {
                // The first change sets the period; later ones are merged in through Extend.
                if (ComputePeriod == null)
                    ComputePeriod = new InfluxPeriodInterval(startTime, endTime);
                else
                {
                    ComputePeriod = ComputePeriod.Value.Extend(startTime, endTime);
                }
            }
        }
    }
}
