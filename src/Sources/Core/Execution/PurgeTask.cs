/*
 * Builds every purge action for one scheduled purge run and sends them, grouped by table, to the
 * purge repository. The constructor sorts the store's time series into buckets. Series claimed by
 * custom strategies' models go into per-child buckets. The rest are split by source (acquired,
 * computed with no source, model-backed) and by whether they are ScalarTimeSeries or spatial.
 * Execute turns each bucket into observed and forecast actions with its matching strategy item,
 * adds historical actions for non-whitelisted series, purges table group by table group while
 * reporting progress, and finally logs results per purge type.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Execution;

internal class PurgeTask
{
    private readonly ILogger<PurgeTask> logger;
    private readonly PurgeStrategy purgeStrategy;
    /// <summary>
    /// Only the Id of each container is used; Execute copies the ids into every PurgeRequest it
    /// sends.
    /// </summary>
    private readonly IEnumerable<TimeSeriesDataContainer> dataContainersToIgnore;
    private readonly List<ITimeSeriesBase> acquiredScalarTimeSeries;
    private readonly List<ITimeSeriesBase> acquiredSpatialTimeSeries;
    private readonly List<ITimeSeriesBase> computedScalarTimeSeries;
    private readonly List<ITimeSeriesBase> computedSpatialTimeSeries;
    private readonly List<ITimeSeriesBase> modelScalarTimeSeries;
    private readonly List<ITimeSeriesBase> modelSpatialTimeSeries;

    /// <summary>
    /// ExtractCustomPurgeTimeSeries creates an entry, possibly empty, for every custom strategy
    /// child, so GetPurgeActionsForCustomPurge can index these dictionaries without a missing-key
    /// check.
    /// </summary>
    private readonly Dictionary<PurgeCustomStrategyChild, List<ITimeSeriesBase>> customPurgeScalarTimeSeries = new();
    private readonly Dictionary<PurgeCustomStrategyChild, List<ITimeSeriesBase>> customPurgeSpatialTimeSeries = new();

    public PurgeTask(PurgeStrategy purgeStrategy, IEnumerable<TimeSeriesDataContainer> dataContainersToIgnore,
        IExecutionEntityStore entityStore)
    {
        logger = entityStore.GetService<ILoggerFactory>().CreateLogger<PurgeTask>();

        // A snapshot taken once; series added to the store later get no observed or forecast
        // actions from this instance.
        var timeSeriesToExecute = entityStore.Entities.OfType<ITimeSeriesBase>().ToArray();
        this.purgeStrategy = purgeStrategy;
        this.dataContainersToIgnore = dataContainersToIgnore;

        // Must run after purgeStrategy and logger are assigned, since it reads both, and before
        // the source split, so that custom-claimed series land in no general bucket and get only
        // their custom strategy's actions.
        timeSeriesToExecute = ExtractCustomPurgeTimeSeries(timeSeriesToExecute, entityStore);

        // Spatial and Scalar TSs are based on the ITimeSeries (Scalar or Spatial)
        // and ScalarTimeSeries (a Spatial TS is a TS with columns other than ScalarTS)
        var acquiredTimeSeries = timeSeriesToExecute.Where(c => c.Source != null && c.Source is not IModelDataSource).ToList();
        // The three filters are disjoint and together cover every remaining series: no source is
        // computed, a model data source is model, anything else is acquired.
        var computedTimeSeries = timeSeriesToExecute.Where(c => c.Source == null).ToList();
        var modelTimeSeries = timeSeriesToExecute.Where(c => c.Source is IModelDataSource).ToList();

        this.acquiredScalarTimeSeries = acquiredTimeSeries.OfType<ScalarTimeSeries>().Cast<ITimeSeriesBase>().ToList();
        // Spatial means every series in the group that is not a ScalarTimeSeries; List.Contains is
        // linear, so each split is quadratic in group size.
        this.acquiredSpatialTimeSeries = acquiredTimeSeries.Where(t => !acquiredScalarTimeSeries.Contains(t)).ToList();
        this.computedScalarTimeSeries = computedTimeSeries.OfType<ScalarTimeSeries>().Cast<ITimeSeriesBase>().ToList();
        this.computedSpatialTimeSeries =
            computedTimeSeries.Where(t => !computedScalarTimeSeries.Contains(t)).ToList();
        this.modelScalarTimeSeries = modelTimeSeries.OfType<ScalarTimeSeries>().Cast<ITimeSeriesBase>().ToList();
        this.modelSpatialTimeSeries = modelTimeSeries.Where(t => !modelScalarTimeSeries.Contains(t)).ToList();
    }

    public void Execute(IInfluxTaskExecutionContext context)
    {
        var purgeRepository = context.ServiceProvider.GetService<IPurgeTimeSeriesRepository>();
        var purgeActionsByTableFactory = context.ServiceProvider.GetService<IPurgeActionsByTableFactory>();

        var purgeActions = GetAllPurgeActions();

        // Historical actions come from the store's TimeSeriesBase entities regardless of the
        // bucket split, so a custom-claimed series still gets them unless whitelisted.
        var influxTimeSeriesToPurge = context.EntityStore.GetEntities<TimeSeriesBase>().ToList();
        var historyScalarPurgeActions = new List<PurgeAction>();
        foreach (TimeSeriesBase ts in influxTimeSeriesToPurge)
        {
            // The whitelist only exempts a series from historical purging; its observed and
            // forecast actions from the buckets are unaffected.
            if (!purgeStrategy.TimeSeriesWhitelist.Contains(ts))
            {
                // Each non-whitelisted series gets two historical actions, observed and forecast,
                // both using the single HistoricDataRetentionDuration.
                historyScalarPurgeActions.Add(new PurgeAction(ts, purgeStrategy.HistoricDataRetentionDuration)
                    .WithIsForecast(false)
                    .WithIsHistorical(true));
                historyScalarPurgeActions.Add(new PurgeAction(ts, purgeStrategy.HistoricDataRetentionDuration)
                    .WithIsForecast(true)
                    .WithIsHistorical(true));
            }
        }

        var allPurgeActions = new List<PurgeAction>();
        allPurgeActions.AddRange(purgeActions);
        allPurgeActions.AddRange(historyScalarPurgeActions);

        // The rounded time is only used in the start message; the repository builds its SQL from
        // the unrounded context.CurrentTime.
        var currentTime = context.CurrentTime.RoundDate(purgeStrategy.InfluxScheduler.Period.TimeSpan);
        logger.LogInformation(ExecutionResources.PurgeDataStart.FormatCurrentCulture(currentTime));

        var purgeActionsByTables = purgeActionsByTableFactory.GetPurgeActionsByTables(allPurgeActions);
        // Progress is cumulative, so after the last table group the reported count equals this
        // total.
        var totalActionsCount = purgeActionsByTables.Sum(actions => actions.GetActionsCount());
        var dataContainersId = dataContainersToIgnore.Select(c => c.Id).ToArray();

        var actionsCount = 0;
        var purgeExecutionResults = new List<PurgeExecutionResult>();
        var purgeExecutionErrorsCount = 0;
        foreach (var purgeActionsByTable in purgeActionsByTables)
        {
            var purgeRequest = new PurgeRequest
            {
                DataContainerIdsToIgnore = dataContainersId,
                PurgeActionsByTable = purgeActionsByTable
            };

            // The error counter is shared by reference across all table groups, so the
            // repository's error cap applies to the whole run; when it throws, Execute ends
            // without logging results.
            List<PurgeExecutionResult> partialResults = purgeRepository.Purge(purgeRequest, context, logger,
                ref purgeExecutionErrorsCount);

            purgeExecutionResults.AddRange(partialResults);

            actionsCount += purgeActionsByTable.GetActionsCount();
            context.Progress.ReportProgress(actionsCount, totalActionsCount);
        }

        LogPurgeExecutionResult(purgeExecutionResults);
    }

    /// <summary>
    /// Removes custom-claimed series from the candidate set and records them per child, split into
    /// scalar and spatial. A series returned by two models or children is still added to each of
    /// their lists, so it gets actions from each, and the warning is logged. The warning also fires
    /// for a series that is not in the store snapshot.
    /// </summary>
    private ITimeSeriesBase[] ExtractCustomPurgeTimeSeries(ITimeSeriesBase[] timeSeries,
        IExecutionEntityStore entityStore)
    {
        HashSet<ITimeSeriesBase> timeSeriecHashSet = new HashSet<ITimeSeriesBase>(timeSeries);

        foreach (PurgeCustomStrategyChild customPurgeStrategyChild in purgeStrategy.CustomPurgeStrategies.ToList())
        {
            this.customPurgeScalarTimeSeries[customPurgeStrategyChild] = new List<ITimeSeriesBase>();
            this.customPurgeSpatialTimeSeries[customPurgeStrategyChild] = new List<ITimeSeriesBase>();

            foreach (Model model in customPurgeStrategyChild.ApplicableModels.ToList())
            {
                List<ITimeSeriesBase> timeSeriesById = model.GetTimeSeriesToPurge(entityStore).ToList();

                List<ITimeSeriesBase> modelSpecificScalarTimeSeries =
                    timeSeriesById.OfType<ScalarTimeSeries>().Cast<ITimeSeriesBase>().ToList();
                this.customPurgeScalarTimeSeries[customPurgeStrategyChild].AddRange(modelSpecificScalarTimeSeries);
                this.customPurgeSpatialTimeSeries[customPurgeStrategyChild].AddRange(
                    timeSeriesById.Where(t => !modelSpecificScalarTimeSeries.Contains(t)).ToList());

                foreach (ITimeSeriesBase timeSerie in timeSeriesById)
                {
                    // Remove returns false when an earlier model or child already took this
                    // series, or when it was never in the snapshot.
                    if (!timeSeriecHashSet.Remove(timeSerie))
                    {
                        logger.LogWarning(
                            "Time Series {timeSeriesName} ({timeSeriesId}) in Model {modelName} ({modelId}) has more than one purge strategy in the Custom Purge !",
                            timeSerie.Name, timeSerie.Id, model.Name, model.Id);
                    }
                }
            }
        }

        // HashSet enumeration order is not guaranteed, so the bucket lists may not follow the
        // store's order.
        return timeSeriecHashSet.ToArray();
    }

    private List<PurgeAction> GetAllPurgeActions()
    {
        var actions = new List<PurgeAction>();

        // Custom actions come first, then acquired, computed and model pairs, each scalar before
        // spatial.
        actions.AddRange(GetPurgeActionsForCustomPurge());

        actions.AddRange(GetPurgeActions(purgeStrategy.AcquiredScalarData, acquiredScalarTimeSeries));
        actions.AddRange(GetPurgeActions(purgeStrategy.AcquiredSpatialData, acquiredSpatialTimeSeries));

        actions.AddRange(GetPurgeActions(purgeStrategy.ComputedScalarData, computedScalarTimeSeries));
        actions.AddRange(GetPurgeActions(purgeStrategy.ComputedSpatialData, computedSpatialTimeSeries));

        actions.AddRange(GetPurgeActions(purgeStrategy.ModelScalarData, modelScalarTimeSeries));
        actions.AddRange(GetPurgeActions(purgeStrategy.ModelSpatialData, modelSpatialTimeSeries));

        return actions;
    }

    /// <summary>
    /// Yields up to two actions per series. For example, three series with both flags enabled give
    /// six actions, three observed and three forecast, each with its own retention. With both flags
    /// off, or with no series, the list is empty.
    /// </summary>
    private List<PurgeAction> GetPurgeActions(
        PurgeStrategyItem strategy,
        List<ITimeSeriesBase> timeSeries)
    {
        var actions = new List<PurgeAction>();

        if (strategy.EnableObservedPurge)
            actions.AddRange(timeSeries.Select(t => new PurgeAction(t, strategy.ObservedRetention)
                .WithIsForecast(false)
                .WithIsHistorical(false)));

        if (strategy.EnableForecastPurge)
            actions.AddRange(timeSeries.Select(t => new PurgeAction(t, strategy.ForecastRetention)
                .WithIsForecast(true)
                .WithIsHistorical(false)));

        return actions;
    }

    private List<PurgeAction> GetPurgeActionsForCustomPurge()
    {
        var actions = new List<PurgeAction>();

        foreach (PurgeCustomStrategyChild purgeChild in purgeStrategy.CustomPurgeStrategies.ToList())
        {
            // Safe to index because the constructor created both entries for every child.
            actions.AddRange(GetPurgeActions(purgeChild.ScalarData, customPurgeScalarTimeSeries[purgeChild]));
            actions.AddRange(GetPurgeActions(purgeChild.SpatialData, customPurgeSpatialTimeSeries[purgeChild]));
        }

        return actions;
    }

    private void LogPurgeExecutionResult(IEnumerable<PurgeExecutionResult> purgeExecutionResults)
    {
        foreach (IGrouping<string, PurgeExecutionResult> groupedResult in purgeExecutionResults.GroupBy(r => r.PurgeType))
        {
            // Only results with CommandIndex 0, the first command of each chain, are summed; rows
            // deleted by later commands in a chain are not in the reported count.
            var purgeCount =
                groupedResult.Where(r => r.CommandIndex == 0).Sum(r => r.PurgedCount);
            logger.LogInformation("Purge type '{purgeType}' - purge count: {purgeCount}", groupedResult.Key, purgeCount);
            // Every non-blank error message in the group is logged at information level, one line
            // each.
            foreach (string errorMessage in groupedResult.Select(r => r.ErrorMessage).Where(mess =>
                         !string.IsNullOrWhiteSpace(mess)))
            {
                logger.LogInformation("Purge type '{purgeType}' - error : {error}", groupedResult.Key, errorMessage);
            }
        }
    }
}
