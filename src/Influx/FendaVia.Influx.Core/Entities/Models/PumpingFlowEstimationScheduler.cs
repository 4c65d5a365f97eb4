/*
 * Schedules pumping flow estimation model runs from two sources: changes reported by a time series
 * tracker and runs a user requests. RegisterTrackerDepencies builds the dependencies map from each
 * pump's run time series to the models using it and registers those series with the tracker under
 * the scheduler id. GetComputeItemsFromTracker later joins tracker changes against that map, and
 * GetUserRunDefaultOptions lists the same models, so registration must come before either yields
 * anything.
 */
using System;
using System.Collections.Generic;
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using System.Diagnostics;
using FendaVia.Influx.Execution.TasksManagement;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities.Models
{
    public class PumpingFlowEstimationScheduler : MultiModelScheduler, ITaskWithUserOptions
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
        /// <summary>
        /// A model is added under a key once for each of its pumps whose run series is that key.
        /// </summary>
        internal Dictionary<TimeSeriesBase, List<PumpingFlowEstimationModel>> dependencies = new Dictionary<TimeSeriesBase, List<PumpingFlowEstimationModel>>();

        public PumpingFlowEstimationScheduler(ITimeSeriesTrackerManager tracker, PumpingFlowEstimationComputationSettings settings)
               : base(tracker, settings, new Guid("142B5057-9768-4964-B0DD-7EEE41AF1710"))
        {
        }
        public override PeriodicModelComputationItem[] GetComputeItemsFromTracker(IInfluxTaskExecutionContext context, TimeSeriesTrackerChangeSet changeSet)
        {
            if (changeSet == null || changeSet.Changes.Count == 0)
            {
                return new PeriodicModelComputationItem[0];
            }

            // Each changed series is matched to its models, and changes are grouped per model into
            // one item from the earliest start to the latest end. For example, changes 10:00–10:05
            // and 10:03–10:20 on one model yield one item 10:00–10:20. Series absent from the map
            // are dropped by the join.
            return (from change in changeSet.Changes
                    join dependency in dependencies on change.TimeSeries equals dependency.Key
                    from model in dependency.Value
                    select new { Model = model, change.StartTime, change.EndTime } into e
                    group e by e.Model into item
                    select new PeriodicModelComputationItem(item.Key, item.Min(e => e.StartTime), item.Max(e => e.EndTime))).ToArray();
        }

        public override PeriodicModelComputationItem[] GetUserComputeItems(IInfluxTaskExecutionContext context)
        {
            PumpingFlowModelUserParameter userParameter = context.Parameters as PumpingFlowModelUserParameter;
            // Parameters of any other type, or none, produce no work.
            if (userParameter == null)
            {
                return new PeriodicModelComputationItem[0];
            }

            // Only enabled models whose ids appear in the user's selection run, all over the same
            // Start–End window.
            return (from entity in context.EntityStore.Entities.OfType<PumpingFlowEstimationModel>().Where(model => model.Enable)
                    join userParamModel in userParameter.Models on entity.Id equals userParamModel.Id
                    select new PeriodicModelComputationItem(entity, userParameter.Start, userParameter.End))
                        .Distinct()
                        .ToArray();
        }

        public TaskUserParameters GetUserRunDefaultOptions()
        {
            Collection<ModelUserParameter> models = dependencies
                .Values
                .SelectMany(models => models)
                .Distinct()
                .Select(model => new ModelUserParameter(model))
                .OrderBy(model => model.Name)
                .ToCollection();

            // The default window runs from yesterday's midnight to today's midnight, taken from
            // DateTimeHelper.UtcNowInSeconds.
            PumpingFlowModelUserParameter options = new PumpingFlowModelUserParameter
            {
                Start = DateTimeHelper.UtcNowInSeconds.AddDays(-1).Date,
                End = DateTimeHelper.UtcNowInSeconds.Date,
                Models = models
            };

            return options;
        }
        internal void RegisterTrackerDepencies(IEnumerable<PumpingFlowEstimationModel> pumpingFlowEstimationModels)
        {
            foreach (PumpingFlowEstimationModel ipv4Model in pumpingFlowEstimationModels)
            {
                // Models with no pumps, or no pump with a run series, are traced as errors and not
                // registered.
                if (ipv4Model.Pumps != null && ipv4Model.Pumps.Any(e => e.RunTimeSeries != null))
                {
                    foreach (ScalarTimeSeries runTimeSerie in ipv4Model.Pumps.Where(e => e.RunTimeSeries != null).Select(e => e.RunTimeSeries))
                    {
                        if (!dependencies.ContainsKey(runTimeSerie))
                        {
                            dependencies.Add(runTimeSerie, new List<PumpingFlowEstimationModel>());
                        }
                        dependencies[runTimeSerie].Add(ipv4Model);
                    }
                    continue;
                }

                TraceSource.TraceError("No valid pump has been found for " + ipv4Model.Name);
            }
            // Registers every key in the map, including keys from earlier calls, since the map is
            // not cleared here.
            this.Tracker.RegisterDependencies(SchedulerId, dependencies.Keys, false);
        }
    }
}
