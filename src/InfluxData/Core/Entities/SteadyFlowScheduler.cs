/*
 * Chooses which steady-flow diagnostic models to recompute, either from tracked time-series
 * changes or from user-run parameters. RegisterTrackerDepencies must run first. It fills the
 * series-to-models map that the tracker path and the default user options both read, and it
 * registers those series with the tracker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;

namespace FendaVia.Influx.Entities
{
    public class SteadyFlowScheduler : MultiModelScheduler, ITask, ITaskWithUserOptions
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
        
        internal Dictionary<TimeSeriesBase, List<SteadyFlowDiagnosticModel>> dependencies = new();

        public SteadyFlowScheduler(ITimeSeriesTrackerManager tracker, SteadyFlowDiagnosticSettings settings)
            : base(tracker, settings, new Guid("F51C3DC4-0D29-48A9-800A-06CDD1003195"))
        {
        }

        public override PeriodicModelComputationItem[] GetComputeItemsFromTracker(IInfluxTaskExecutionContext context, TimeSeriesTrackerChangeSet changeSet)
        {
            if (changeSet == null || changeSet.Changes.Count == 0)
            {
                return new PeriodicModelComputationItem[] { };
            }

            // Each change is matched to the models that depend on its series. For each model, the
            // earliest change start is kept and the end is the current time. For example, changes
            // starting at 02:00 and 05:00 on two series used by one model give a single item from
            // 02:00 to now.
            return changeSet.Changes
                .Join(dependencies, change => change.TimeSeries, dependency => dependency.Key, (change, dependency) =>
                    dependency.Value.Select(model => (model, change.StartTime, change.EndTime))
                ).SelectMany(e => e).GroupBy(e => e.model).Select(item => new PeriodicModelComputationItem(item.Key, item.Min(e => e.StartTime), context.CurrentTime))
                .ToArray();
        }

        public override PeriodicModelComputationItem[] GetUserComputeItems(IInfluxTaskExecutionContext context)
        {
            if (context.Parameters is not SteadyFlowRunUserParameters parameters)
            {
                return Array.Empty<PeriodicModelComputationItem>();
            }
            // Only enabled models whose Id appears among the parameter models are included, each
            // with the user's Start and End. Any other parameter type yields no items.
            return context.EntityStore.Entities.OfType<SteadyFlowDiagnosticModel>()
                .Where(model => model.Enable)
                .Join(parameters.Models, entity => entity.Id, userParamModel => userParamModel.Id, (entity, userParamModel) =>
                    new PeriodicModelComputationItem(entity, parameters.Start, parameters.End)
                ).Distinct().ToArray();
        }

        public TaskUserParameters GetUserRunDefaultOptions()
        {
            var models = dependencies.Values.SelectMany(models => models).Distinct().Select(model => new ModelUserParameter(model)).OrderBy(model => model.Name).ToCollection();
            // The default window runs from the start of the previous day to the start of the
            // current day, with each registered model listed once and sorted by name.
            return new SteadyFlowRunUserParameters
            {
                Start = DateTimeHelper.UtcNowInSeconds.AddDays(-1).Date,
                End = DateTimeHelper.UtcNowInSeconds.Date,
                Models = models
            };
        }

        internal void RegisterTrackerDepencies(IEnumerable<SteadyFlowDiagnosticModel> models)
        {
            foreach (var model in models)
            {
                foreach (var timeSeries in model.GetTrackerDependencies())
                {
                    // A model with an unresolved dependency is logged, and its remaining series
                    // are still registered.
                    if(timeSeries == null)
                    {
                        TraceSource.TraceError(StringHelper.FormatCurrentUICulture(EntitiesResources.SteadyFlowRecomputeMissingSeries, model.Name));
                        continue;
                    }
                    if (!dependencies.ContainsKey(timeSeries))
                    {
                        dependencies.Add(timeSeries, new List<SteadyFlowDiagnosticModel>());
                    } 
                    dependencies[timeSeries].Add(model);
                }
            }
            // Every key gathered so far is registered, including keys from earlier calls, because
            // this method never clears the map.
            Tracker.RegisterDependencies(SchedulerId, dependencies.Keys, false);
        }
    }
}
