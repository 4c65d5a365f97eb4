/*
 * Runs forecast condition models when the tracker reports changes to the series their conditions
 * read. RegisterTrackerDepencies must run first: it builds the map from input series to models and
 * registers those series under SchedulerId. On each Execute, the changes are fetched, turned into
 * one compute period per affected model, and each such model runs once through the execution
 * helper. The change set is committed only after every model has finished.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Task tracking observed compute time series changes and execute <see cref="ForecastConditionModel"/> entities that appear dependant to that new compute.
    /// </summary>
    public class ForecastConditionScheduler : ITask
    {
        #region ITask Members

        private readonly ITimeSeriesTrackerManager tracker;
        private readonly ForecastConditionModel[] models;
        /// <summary>
        /// Maps each condition input series to the models that read it; it is filled by
        /// RegisterTrackerDepencies and read by GetModelsToRun.
        /// </summary>
        private readonly Dictionary<Em2s.TimeSeries.ScalarTimeSeries, List<ForecastConditionModel>> dependencies = new Dictionary<Em2s.TimeSeries.ScalarTimeSeries, List<ForecastConditionModel>>();
        /// <summary>
        /// The same id is used to register dependencies, fetch changes and commit them, so it must
        /// match across instances and runs.
        /// </summary>
        internal Guid SchedulerId = new Guid("f9e21332-2595-4e16-bfcb-8a655b7e3493"); // Doit toujours être prédictible

        public ForecastConditionScheduler(ITimeSeriesTrackerManager tracker, ForecastConditionModel[] models)
        {
            this.tracker = tracker;
            this.models = models;
        }

        /// <summary>
        /// Collects, per model, the period spanned by all changes touching it during one run.
        /// </summary>
        private class ModelsToRun
        {
            public ModelsToRun(ForecastConditionModel model)
            {
                this.Model = model;
            }

            public ForecastConditionModel Model { get; private set; }

            /// <summary>
            /// Null means no change touched the model, and GetModelsToRun drops such entries.
            /// </summary>
            public InfluxPeriodInterval? ComputePeriod { get; private set; }

            /// <summary>
            /// The first change sets the interval, and later ones are combined into it through
            /// Extend.
            /// </summary>
            public void AddPeriod(DateTime startTime, DateTime endTime)
            {
                if (this.ComputePeriod == null)
                {
                    this.ComputePeriod = new InfluxPeriodInterval(startTime, endTime);
                }
                else
                {
                    this.ComputePeriod = this.ComputePeriod.Value.Extend(startTime, endTime);
                }
            }
        }

        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();


        /// <summary>
        /// Changes are fetched outside the try. If a model throws or cancellation is requested,
        /// CommitChangeSet is skipped and the changes stay uncommitted, but the overall progress is
        /// still ended.
        /// </summary>
        public void Execute(IInfluxTaskExecutionContext context)
        {
            var changes = this.tracker.GetChanges(this.SchedulerId);
            try
            {

                // When there are no changes, execution skips straight to the commit.
                if (changes.Changes.Count > 0)
                {
                    TraceSource.TraceVerbose(EntitiesResources.StartingComputingForecastConditions);
                    // Every subtask gets weight 1.0 and is looked up again below by model name.
                    var modelsToRun = GetModelsToRun(changes);

                    // register progress subtask
                    modelsToRun.ForEach(m => context.Progress.CreateSubTask(m.Model.Name, 1.0));


                    // Cancellation is checked between models, not while a model is computing.
                    foreach (var modelToRun in modelsToRun)
                    {
                        // manage cancellation
                        context.CancellationToken.ThrowIfCancellationRequested();

                        // determine the computing period
                        var startTime = modelToRun.ComputePeriod.Value.StartTime;
                        // Value is safe to read here because GetModelsToRun returns only models
                        // with a period.
                        var endTime = modelToRun.ComputePeriod.Value.EndTime;

                        TraceSource.TraceVerbose(EntitiesResources.StartForecastConditionModel, modelToRun.Model.Name, startTime, endTime);

                        // get the progress subtask
                        var progress = context.Progress.SubTasks.Single(t => t.Name == modelToRun.Model.Name);

                        // exectue the compute and output ts fault recording
                        Execution.TasksManagement.TaskExecutionHelper.ExecuteModelAndSaveExecutionAndFaultTimeSeries(modelToRun.Model, context, progress, startTime, endTime, (c, t, s, e) =>
                        {
                            // actual compute implementation
                            modelToRun.Model.Execute(c, t, s, e);
                        });

                        // finish the progress
                        progress.ReportEnd();

                        TraceSource.TraceVerbose(EntitiesResources.EndForecastConditionModel, modelToRun.Model.Name);
                    }
                    TraceSource.TraceVerbose(EntitiesResources.EndForecastConditionModel);
                }

                // Committing marks these changes as handled for this scheduler id.
                this.tracker.CommitChangeSet(changes);
            }
            finally
            {
                context.Progress.ReportEnd();
            }
        }

        /// <summary>
        /// A model is added to a series' list once for each of its conditions that reads that
        /// series. Series identity is tested by reference.
        /// </summary>
        internal void RegisterTrackerDepencies()
        {
            // register dependencies to the condition time series
            this.models.ForEach(m => m.Conditions.ForEach(c =>
                {
                    // scalar time series
                    if (this.dependencies.Any(g => ReferenceEquals(g.Key, c.TimeSeries)))
                    {
                        this.dependencies[c.TimeSeries].Add(m);
                    }
                    else
                    {
                        this.dependencies.Add(c.TimeSeries, new List<ForecastConditionModel> { m });
                    }
                }));
            // Only the series keys are registered; the model lists stay local for GetModelsToRun.
            this.tracker.RegisterDependencies(this.SchedulerId, this.dependencies.Keys, true);
        }

        /// <summary>
        /// Gets models to run.
        /// </summary>
        /// <returns></returns>
        private List<ModelsToRun> GetModelsToRun(TimeSeriesTrackerChangeSet changeset)
        {
            // Every model starts with a null period, keyed by its Id.
            var result = this.models.ToDictionary(m => m.Id, m => new ModelsToRun(m));
            foreach (var change in changeset.Changes)
            {
                // Each change widens the period of every model depending on its series. Changes
                // [t1,t2] and [t3,t4] on a series read by model A both go into A's period.
                this.dependencies[(Em2s.TimeSeries.ScalarTimeSeries)change.TimeSeries].ForEach(m => result[m.Id].AddPeriod(change.StartTime, change.EndTime));
            }

            // Only models touched by at least one change are run.
            return result.Values.Where(m => m.ComputePeriod != null).ToList();
        }

        #endregion ITask
    }
}
