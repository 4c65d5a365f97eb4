/*
 * Re-checks the validity of samples in tracked series against trigger series and numeric
 * conditions, then writes back validity changes, samples it creates, and removals of samples it
 * created earlier. ExecuteTask pulls the tracker change set for this model's Id and turns it into
 * aggregated queries, using the dependency list that GetDependencies loaded earlier. For each
 * query it walks the owner and trigger sample dates in ascending order. A PreviousInformation
 * object carries the last valid value and the current validity from one date to the next, and the
 * Assign methods return an integer action that InvalidationResults sorts into update, remove or
 * remove-then-add lists. SaveValidationChangesAsync applies those lists and flags the range to the
 * compute dispatcher, and the change set is committed only once the whole run returns.
 */
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Threading;
using Microsoft.EntityFrameworkCore;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Connectors;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Entities.Models;
 
/// <summary>
/// Acts as both a model and a scheduled task. The tracker hands it changes keyed by its Id, and all
/// writes go back into the series being validated.
/// </summary>
[DataContract(Namespace = Consts.DataContractNamespace)]
[LocalizableDisplayName(typeof(EntitiesResources), "GateDataCoherenceModel")]
public class GateDataCoherenceModel : Model, IScheduledTask
{
    #region Members
    #region Private
    /// <summary>
    /// Shared by every instance. It receives verbose traces of each planned write and error traces
    /// when a query fails.
    /// </summary>
    private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

    /// <summary>
    /// Assigned in ExecuteTask before validation starts. GetMaxDateAsync and
    /// SaveValidationChangesAsync read it for the current UTC time, so neither may run before
    /// ExecuteTask has set it.
    /// </summary>
    private ITimeService timeService;
    /// <summary>
    /// Filled by GetDependencies and read when queries are built from the change set. If
    /// GetDependencies has not run on this instance, the list is still empty at that point.
    /// </summary>
    private List<GateDataCoherenceModelDependency.GateDataCoherenceValidationDependency>
        dataCoherenceValidationDependencies = new();
    #endregion
    #region Public

    /// <summary>   Default constructor. </summary>
    public GateDataCoherenceModel()
    {
        // The Id is fixed, so every instance registers and reads tracker changes under the same
        // key.
        Id = new("0337DBB5-FFFF-4767-8DAC-5F99764E046B");
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "Scheduler")]
    [Required]
    public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

    #endregion
    #endregion
    #region Methods

    #region Public Methods

    /// <summary>
    /// Registers every distinct series returned by GetDependencies under this model's Id, so that
    /// changes on any of them appear in tracker.GetChanges(Id). As a side effect it refreshes the
    /// cached dependency list that ExecuteTask later uses.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void RegisterTrackerDependencies(ITimeSeriesTrackerManager tracker, IEntityStore executionEntityStore)
    {
        tracker.RegisterDependencies(Id,
            GetDependencies(executionEntityStore),
            true);
    }
    
    /// <summary>
    /// Delegates to ExecuteTask through TaskExecutionHelper, which receives this model, the context
    /// and the callback.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void Execute(IInfluxTaskExecutionContext context)
    {
        TaskExecutionHelper.ExecuteModelAndSaveExecutionAndFaultTimeSeries(this, context, _ => ExecuteTask(context));
    }

    /// <summary>
    /// Returns an empty list because the model writes its results back into the series it validates
    /// rather than into declared output series.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore)
    {
        return new List<ITimeSeriesBase>();
    }

    /// <summary>
    /// Stops early when cancellation is already requested or when the tracker has no pending
    /// changes for this Id. Otherwise it runs the async validation to completion on the calling
    /// thread and then commits the change set.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void ExecuteTask(
        IInfluxTaskExecutionContext context)
    {
        if (context.CancellationToken.IsCancellationRequested)
            return;

        var tracker = context.ServiceProvider.GetService<ITimeSeriesTrackerManager>();

        var changeSet = GetRecomputeSeriesTrackerChangeSet(tracker);

        if (changeSet == null)
            return;

        // Must be set before the validation run, because GetMaxDateAsync and
        // SaveValidationChangesAsync read it.
        timeService = context.ServiceProvider.GetService<ITimeService>();
        // Blocks until every aggregated query has been processed. Failures inside a single query
        // are caught within the loop, so only exceptions raised outside that loop keep the commit
        // below from running.
        AsyncHelper.RunSynchronously(() => CreateAndLaunchDataCoherenceValidationQueriesAsync(changeSet, context));

        // Reached only when the validation run returns without throwing.
        tracker.CommitChangeSet(changeSet);
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Replaces the cached dependency list on each call. It then flattens every dependency's series
    /// into one sequence with duplicates removed, so a series shared by two dependencies appears
    /// once.
    /// </summary>
    internal IEnumerable<ScalarTimeSeries> GetDependencies(IEntityStore entityStore)
    {
        dataCoherenceValidationDependencies = GateDataCoherenceModelDependency.GetGateDataCoherenceModelDependencies(entityStore).ToList();
        
        return dataCoherenceValidationDependencies.SelectMany(dependency => dependency.DependencySeries).Distinct();
    }
    
    #endregion

    #region Private Methods

    #region Infrastructure Methods

    /// <summary>
    /// Returns null both when the tracker has no change set and when the change set holds no
    /// changes, so callers need a single null check.
    /// </summary>
    [ExcludeFromCodeCoverage] // Not testable, use to call the main logic
    private TimeSeriesTrackerChangeSet? GetRecomputeSeriesTrackerChangeSet(ITimeSeriesTrackerManager tracker)
    {
        var changeSet = tracker.GetChanges(Id);

        return changeSet is not null && changeSet.Changes.Any() ? changeSet : null;
    }
    #endregion
    #region Main Methods

    /// <summary>
    /// Builds the aggregated queries and drops null entries. The queries then run one after another
    /// through a single dispatcher named after the model. Each query has its own try/catch, so a
    /// failing series records a fault and the loop moves on to the next one.
    /// </summary>
    private async Task CreateAndLaunchDataCoherenceValidationQueriesAsync(
        TimeSeriesTrackerChangeSet changeSet,
        IInfluxTaskExecutionContext context)
    {
        var validationQueries = GateDataCoherenceModelQuery.AssignValidationQueriesFromTrackerChanges(changeSet,
            dataCoherenceValidationDependencies).SelectNonNull().ToArray();
        // Checked once before any query runs. Inside the loop, each query checks cancellation
        // itself.
        context.CancellationToken.ThrowIfCancellationRequested();
        
        // Disposed when the method returns, after every query has had its chance to append
        // observed computes to it.
        using var dispatcher = context.ComputeDispatcherFactory.Create(Name);

        for (var i = 0; i < validationQueries.Length; i++)
        {
            try
            {
                await ApplyDataCoherenceValidationQueriesAsync(validationQueries[i], dispatcher,
                    context.CancellationToken);
                // Saved per query, so a success after an earlier failure writes a non-fault value
                // again.
                SaveModelFaultTimeSeries(context.CurrentTime, false, dispatcher);
            }
            catch (Exception ex)
            {
                SaveModelFaultOnException(validationQueries[i], context.CurrentTime, dispatcher, ex);
            }

            // Progress is the share of queries finished, whether they failed or not. With 4
            // queries it reports 25, 50, 75 and 100. With no queries the loop never runs and
            // nothing is reported.
            context.Progress.ReportProgress((i + 1) * 100.0 / validationQueries.Length);
        }
    }


    /// <summary>
    /// Writes a fault value, then traces the series name followed by the exception details.
    /// </summary>
    [ExcludeFromCodeCoverage] // Side only method
    private void SaveModelFaultOnException(
        GateDataCoherenceModelQuery.AggregatedGateDataCoherenceValidationQuery query, DateTime time,
        IComputeDispatcher computeDispatcher, Exception exception)
    {
        SaveModelFaultTimeSeries(time, true, computeDispatcher);
        TraceSource.TraceError(
            $"Error while applying Gate data coherence model on serie {query.InternalSerie}, it might be a computed source causing the error");
        TraceSource.TraceException(exception);
    }

    /// <summary>
    /// Validates one series over [StartTime, maxEnd]. It loads the trigger samples, the series' own
    /// tagged samples and the state just before the start. It then walks every owner and trigger
    /// date in order, asks GetSampleWithAction what to do at each one, and carries the returned
    /// PreviousInformation into the next date. All collected actions are written in one pass at the
    /// end.
    /// </summary>
    private async Task ApplyDataCoherenceValidationQueriesAsync(
        GateDataCoherenceModelQuery.AggregatedGateDataCoherenceValidationQuery aggregatedQuery,
        IComputeDispatcher dispatcher,
        CancellationToken cancellationToken)
    {
        var start = aggregatedQuery.StartTime;

        // maxEnd can reach past the query's EndTime, up to the latest sample of the series or its
        // triggers, or up to the current time.
        var maxEnd = await GetMaxDateAsync(aggregatedQuery, cancellationToken).ConfigureAwait(false);

        TraceSource.TraceVerbose(
            $"Start validation for {aggregatedQuery.InternalSerie.GetFullName()} from {start} to {maxEnd}");
        cancellationToken.ThrowIfCancellationRequested();

        // Built over the same extended range, so trigger dates after EndTime can still drive
        // invalidations.
        var invalidationConditionsCheckers =
            CreateInvalidationConditionsCheckers(aggregatedQuery, start, maxEnd, cancellationToken);

        cancellationToken.ThrowIfCancellationRequested();

        // Tags are requested because the decision methods read the invalidation and data-added
        // tags of owner samples.
        IntervalTimeSeriesQuery query = new(start, maxEnd)
        {
            IncludeTags = true
        };
        var serieSamplesToValidate = await aggregatedQuery.InternalSerie
            .GetDataSamplesAsync(query, cancellationToken).ConfigureAwait(false);
        var serieToValidateSamples = serieSamplesToValidate.ToArray();

        // With no samples of its own in range, nothing is saved and nothing is flagged to the
        // dispatcher. This check also keeps the owner cursor below from indexing into an empty
        // array.
        if (serieToValidateSamples.Length == 0)
            return;

        cancellationToken.ThrowIfCancellationRequested();

        // Returns the validity and last valid value just before start, plus an earlier sample that
        // can stand in for dates preceding the first in-range sample.
        var (sampleToPrepend, previousInformation) = await RetrieveInitialPreviousInformationAsync(aggregatedQuery.InternalSerie, start, cancellationToken).ConfigureAwait(false);

        cancellationToken.ThrowIfCancellationRequested();

        // The cursors below only move forward, so the walk relies on these dates being ascending.
        // The filter drops dates outside [StartTime, maxEnd], including trigger samples fetched
        // before or after the range.
        var samplesDates = GateDataCoherenceModelUtils.MergeAndOrderDateTimes(serieToValidateSamples,
                invalidationConditionsCheckers.SelectMany(v => v.TriggerSeriesWithSamples.SelectMany(tsws => tsws.AllSamplesDates)))
            .Where(d => d >= aggregatedQuery.StartTime && d <= maxEnd).ToList();

        var invalidationResults = new InvalidationResults();

        // The earlier sample is prepended only when it is not similar to the first in-range
        // sample. Its date is not in samplesDates, so it is never judged itself, but dates between
        // start and the first in-range sample resolve to it. For example, with start 10:00, a
        // prepended sample at 09:30 and the first in-range sample at 10:20, a trigger date of
        // 10:05 is judged against the 09:30 sample.
        if (sampleToPrepend != null && !GateDataCoherenceModelUtils.AreSamplesSimilar(serieToValidateSamples[0], sampleToPrepend))
        {
            serieToValidateSamples = serieToValidateSamples.Prepend(sampleToPrepend).ToArray();
        }

        // This is the owner cursor. It is built without numeric conditions because only its
        // CurrentSample is ever read.
        var ownerSeriesWithCondition = new SamplesWithNumericConditions(serieToValidateSamples, null);

        foreach (var time in samplesDates)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Points the cursor at the last owner sample at or before time, or at the first sample
            // when every sample is later.
            ownerSeriesWithCondition.UpdateCurrentSample(time);
            // True only when time precedes every owner sample, which happens when no earlier
            // sample was prepended. Such dates are skipped.
            if (time < ownerSeriesWithCondition.CurrentSample.Time)
            {
                continue;
            }

            var resultSampleWithAction =  GetSampleWithAction(ownerSeriesWithCondition.CurrentSample, time, previousInformation, invalidationConditionsCheckers);
            // A null result means no decision at this date, and previousInformation is left as it
            // was.
            if (resultSampleWithAction == null)
            {
                continue;
            }
            
            // Carrying the returned state forward is what lets a later date know whether the
            // series was valid and which value to repeat.
            previousInformation = resultSampleWithAction.PreviousInformation;
            // The current owner sample is passed so that an update identical to it can be dropped.
            invalidationResults.AddSampleWithAction(resultSampleWithAction, ownerSeriesWithCondition.CurrentSample);
            
        }
        await SaveValidationChangesAsync(aggregatedQuery.InternalSerie, start, maxEnd, dispatcher, invalidationResults, cancellationToken);
    }

    /// <summary>
    /// Samples already invalidated by another source, or whose validation changed since this model
    /// invalidated them, are left untouched and only update the running state. Otherwise, the
    /// presence of the addition tag routes the sample either to the branch for samples this model
    /// added or to the branch for all other samples.
    /// </summary>
    private SampleWithAction? GetSampleWithAction(DataSample<double> currentSample, DateTime dateTime,
        PreviousInformation previousInformation, List<InvalidationConditionsChecker> invalidationConditionsCheckers)
    {
        if (GateDataCoherenceModelUtils.IsInvalidatedByAnotherSourceForTime(currentSample, dateTime) || GateDataCoherenceModelUtils.HasValidationOnCurrentSampleBeenChangedSinceModelInvalidation(currentSample, dateTime))
        {
            previousInformation.Update(currentSample);
            // InvalidationResults never stores action 0, so this result only advances the state,
            // which Update has already changed in place.
            return new SampleWithAction(currentSample, 0, previousInformation);
        }

        if (GateDataCoherenceModelUtils.GetAdditionTag(currentSample) != null)
        {
            return AssignInformationForSampleAddedByModelForDate(dateTime, currentSample, previousInformation,
                invalidationConditionsCheckers);
        }

        return AssignInformationForSampleNotAddedByModelForDate(dateTime, currentSample, previousInformation,
            invalidationConditionsCheckers);
    }

    /// <summary>
    /// Applies updates first, then removals, then remove-then-add entries, checking cancellation
    /// between them. The dispatcher is signalled only when at least one list held entries.
    /// </summary>
    private async Task SaveValidationChangesAsync(ScalarTimeSeries series, DateTime start, DateTime end,
        IComputeDispatcher computeDispatcher, InvalidationResults invalidationResults,
        CancellationToken cancellationToken)
    {
        var appendObservedCompute = false;
        if (invalidationResults.SamplesToUpdate.Count > 0)
        {
            appendObservedCompute = true;
            invalidationResults.SamplesToUpdate.ForEach(s =>
            {
                TraceSource.TraceVerbose($"Update sample: time - {s.Sample.Time} | reason - {s.Reason} | invalidation rule - {s.InvalidationRule}");
            });
            
            // Each updated sample gets an arrival time equal to the current UTC time truncated to
            // the millisecond, read once per sample.
            await series.SaveDataSamplesAsync(invalidationResults.SamplesToUpdate.Select(swa =>
                swa.Sample.DuplicateWithArrivalTime(timeService.GetCurrentUtcTime().TruncateMillisecond())).ToList(), cancellationToken);
        }

        cancellationToken.ThrowIfCancellationRequested();

        if (invalidationResults.SamplesToRemove.Count > 0)
        {
            appendObservedCompute = true;
            foreach (var sampleToRemove in invalidationResults.SamplesToRemove)
            {
                TraceSource.TraceVerbose(
                    $"Remove sample: time - {sampleToRemove.Sample.Time} | reason - {sampleToRemove.Reason} | invalidation rule - {sampleToRemove.InvalidationRule}");
                // Deletes by sample time, one call per sample, with a cancellation check after
                // each call.
                await series.DeleteDataSamplesAsync(new DataSamplesDeletionCriteria(sampleToRemove.Sample.Time),
                    cancellationToken);
                
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        if (invalidationResults.SamplesToRemoveThenAdd.Count > 0)
        {
            appendObservedCompute = true;
            
            foreach (var sampleToRemoveThenAdd in invalidationResults.SamplesToRemoveThenAdd)
            {
                TraceSource.TraceVerbose($"Remove then add sample: time - {sampleToRemoveThenAdd.Sample.Time} | reason - {sampleToRemoveThenAdd.Reason} | invalidation rule - {sampleToRemoveThenAdd.InvalidationRule}");
                await series.DeleteDataSamplesAsync(new DataSamplesDeletionCriteria(sampleToRemoveThenAdd.Sample.Time),
                    cancellationToken);
            }

            // The re-added samples carry the same times as the deleted ones, so this single save
            // has to come after every deletion in the loop above.
            await series.SaveDataSamplesAsync(invalidationResults.SamplesToRemoveThenAdd.Select(swa => swa.Sample).ToList(), cancellationToken);
        }

        // Flags the whole [start, end] range of this series once, not once per sample.
        if (appendObservedCompute)
            computeDispatcher.AppendObservedCompute(start, end, series);
    }

    #region Sector

    #region Outside validation sector

    /// <summary>
    /// Handles a user sample sitting on the current date. The running state takes the sample's
    /// validity and value, and the only possible write is removing the
    /// consistency_check_invalidation tag, as action 2.
    /// </summary>
    private SampleWithAction AssignSampleWithActionForUserSampleOnSampleNotAddedByModel(PreviousInformation previousInformation,  DataSample<double> currentUserSampleToValidate)
    {
        previousInformation.Update(currentUserSampleToValidate);

        if (currentUserSampleToValidate.Tags.Contains("consistency_check_invalidation"))
        {
            return new SampleWithAction(currentUserSampleToValidate.DuplicateWithTagRemoved("consistency_check_invalidation"),
                2, previousInformation)
            {    
                Reason = "Remove consistency_check_invalidation from user sample"
            };
        }
        // A null sample is acceptable here because action 0 never reaches the update, removal or
        // remove-then-add lists.
        return new SampleWithAction(null as DataSample<double>, 0, previousInformation);
    }


    /// <summary>
    /// Decides what to do when a checker flags a sample the model did not add. The new state keeps
    /// the last valid value but becomes invalid.
    /// </summary>
    private SampleWithAction? AssignSampleWithActionForNonAddedSampleCheckedAsInvalid(
        DataSample<double> currentSample, SampleToInvalidateWithInvalidationRule sampleCheckedAsInvalid,
        DateTime dateTime, PreviousInformation previousInformation)
    {
        var updatedPreviousInformation = new PreviousInformation { Value = previousInformation.Value, IsValid = false };
        // The date comes from a trigger, not from an owner sample. A new invalid sample is created
        // at that date only when the series was valid until now. If it was already invalid, null
        // is returned and the state stays unchanged, since nothing switched.
        if (currentSample.Time != dateTime)
        {
            if (previousInformation.IsValid)
            {
                // The created sample drops the plain invalidation tag, gains the data-added tag
                // with value invalid, and gets Reconstructed status.
                sampleCheckedAsInvalid.SampleToInvalidate =
                    sampleCheckedAsInvalid.SampleToInvalidate
                        .DuplicateWithTime(dateTime)
                        .DuplicateWithValidity(false)
                        .DuplicateWithTagRemoved("consistency_check_invalidation")
                        .DuplicateWithTag("consistency_check_invalidation_data_added",
                            "invalid")
                        .DuplicateWithStatus(DataSampleStatus.Reconstructed);
                return new SampleWithAction(sampleCheckedAsInvalid, 2,
                    updatedPreviousInformation)
                {
                    Reason = "Create sample as validity switched from valid to invalid and no sample on validation time"
                };
            }
        }
        else if (sampleCheckedAsInvalid.SampleToInvalidate.Time != currentSample.Time || currentSample.IsMissing ||
                 sampleCheckedAsInvalid.SampleToInvalidate.Value != currentSample.Value || currentSample.IsValid)
        {
            // An owner sample sits on the date, so it is rewritten as invalid with the
            // consistency_check_invalidation tag. The exception is a sample that already matches
            // the candidate in time and value, is not missing and is already invalid; then action
            // 0 records only the state change.
            sampleCheckedAsInvalid.SampleToInvalidate = sampleCheckedAsInvalid.SampleToInvalidate
                .DuplicateWithValidity(false)
                .DuplicateWithTag("consistency_check_invalidation", "invalid");
            return new SampleWithAction(sampleCheckedAsInvalid, 2,
                updatedPreviousInformation)
            {
                Reason = "Invalidate existing sample"
            };
        }
        else
        {
            return new SampleWithAction(null as DataSample<double>, 0,
                updatedPreviousInformation);
        }

        return null;
    }

    /// <summary>
    /// Counterpart of the invalid case, for a sample that no checker flagged. The new state is
    /// valid and takes the sample's value, or keeps the previous value when the sample is missing.
    /// </summary>
    private SampleWithAction? AssignSampleWithActionForNonAddedSampleCheckedAsValid(
        DataSample<double> currentSample, DateTime dateTime, PreviousInformation previousInformation)
    {
        var updatedPreviousInformation = new PreviousInformation
        {
            Value = currentSample.IsMissing ? previousInformation.Value : currentSample.Value,
            IsValid = true
        };
        if (currentSample.Time != dateTime)
        {
            // On a trigger-only date, a sample is created only when validity switches from invalid
            // to valid. With no earlier valid value a missing sample is created; otherwise the
            // last valid value is repeated. For example, a last valid value of 5 followed by an
            // invalid stretch yields a valid sample of 5 at this date.
            if (!previousInformation.IsValid)
            {
                return previousInformation.Value == null
                    ? new SampleWithAction(
                        DataSampleHelper.CreateMissing<double>(dateTime)
                            .DuplicateWithTagRemoved("consistency_check_invalidation")
                            .DuplicateWithTag("consistency_check_invalidation_data_added",
                                "valid")
                            .DuplicateWithStatus(DataSampleStatus.Reconstructed),
                        2, updatedPreviousInformation)
                    {
                        Reason = "Create missing sample as no previous valid value to report for sample creation"
                    }
                    : new SampleWithAction(
                        currentSample.DuplicateWithValue(previousInformation.Value.Value).DuplicateWithTime(dateTime)
                            .DuplicateWithValidity(true)
                            .DuplicateWithTagRemoved("consistency_check_invalidation")
                            .DuplicateWithTag("consistency_check_invalidation_data_added",
                                "valid")
                            .DuplicateWithStatus(DataSampleStatus.Reconstructed),
                        2, updatedPreviousInformation)
                    {
                        Reason = "Create valid sample as previous was invalid and no sample at that validation time"
                    };
            }

            // Already valid before this date, so there is nothing to create.
            return new SampleWithAction(null as DataSample<double>, 0,
                updatedPreviousInformation);
        }
        else if (!currentSample.IsValid)
        {
            // An invalid owner sample on the date is made valid again and loses the invalidation
            // tag.
            updatedPreviousInformation.IsValid = true;
            return new SampleWithAction(
                currentSample.DuplicateWithValidity(true)
                    .DuplicateWithTagRemoved("consistency_check_invalidation"),
                2, updatedPreviousInformation)
            {
                Reason = "Validate existing sample"
            };
        }
        else
        {
            return new SampleWithAction(null as DataSample<double>, 0,
                updatedPreviousInformation);
        }
    }

    /// <summary>
    /// Handles samples the model did not add. User samples on the date take a separate path; all
    /// others go through the checkers and then to the invalid or valid branch.
    /// </summary>
    private SampleWithAction AssignInformationForSampleNotAddedByModelForDate(DateTime dateTime,
        DataSample<double> currentSample, PreviousInformation previousInformation,
        List<InvalidationConditionsChecker> validators)
    {
        if (GateDataCoherenceModelUtils.IsSampleUserAndOnTime(currentSample, dateTime))
        {
            return AssignSampleWithActionForUserSampleOnSampleNotAddedByModel(previousInformation, currentSample);
        }

        // When the owner sample lies before the date, is not missing and a valid value is known,
        // the checkers judge the last valid value at this date instead of the old sample's value.
        // For example, with an invalidated sample of 7 at 10:00 and a last valid value of 5, a
        // trigger date of 10:05 tests 5.
        var invalidationSample = currentSample.Time == dateTime || !previousInformation.Value.HasValue ||
                                 currentSample.IsMissing
            ? AssignInvalidateSampleIfInvalidStatus(validators, currentSample, dateTime)
            : AssignInvalidateSampleIfInvalidStatus(validators,
                currentSample.DuplicateWithValue(previousInformation.Value.Value), dateTime);

        if (invalidationSample != null)
        {
            return AssignSampleWithActionForNonAddedSampleCheckedAsInvalid(currentSample, invalidationSample, dateTime,
                previousInformation);
        }

        return AssignSampleWithActionForNonAddedSampleCheckedAsValid(currentSample, dateTime, previousInformation);
    }

    #endregion

    #region Inside validation sector

    /// <summary>
    /// Handles a model-added sample that the checkers still flag. With a known value and an already
    /// invalid state, the added sample is redundant and is removed (action 1). With a known value
    /// and a valid state, its value is reset to that last valid value. With no known value, it is
    /// rewritten only when it differs from the candidate; otherwise null leaves the state
    /// unchanged.
    /// </summary>
    private SampleWithAction? AssignSampleWithActionForPreviouslyAddedWhenSampleIsToInvalidate(
        DataSample<double> currentSample, SampleToInvalidateWithInvalidationRule sampleToInvalidate,
        DataSample<double> updatedSample, PreviousInformation previousInformation)
    {
        var updatedPreviousInformation = new PreviousInformation { Value = previousInformation.Value, IsValid = false };
        // The write kind for an existing added sample comes from GateDataCoherenceModelUtils and
        // is used by both update paths below.
        var updateAction = GateDataCoherenceModelUtils.AssignUpdateAction(currentSample);
        if (previousInformation.Value.HasValue)
        {
            if (!previousInformation.IsValid)
            {
                return new SampleWithAction(sampleToInvalidate, 1, updatedPreviousInformation){Reason = "Remove previously added sample as validity is same as previous sample"};
            }

            sampleToInvalidate.SampleToInvalidate =
                sampleToInvalidate.SampleToInvalidate.DuplicateWithValue(previousInformation.Value.Value);
            return new SampleWithAction(sampleToInvalidate, updateAction, updatedPreviousInformation)
            {
                Reason = "Update value of previously added sample to match previous valid sample value"
            };
        }

        if (!GateDataCoherenceModelUtils.AreSamplesSimilar(sampleToInvalidate.SampleToInvalidate, updatedSample))
        {
            return new SampleWithAction(sampleToInvalidate, updateAction, updatedPreviousInformation)
            {
                Reason = "Update added sample when no previous valid sample and calculated value different from current"
            };
        }

        return null;
    }

    /// <summary>
    /// Returns the value an added sample should carry. It is unchanged when no valid value is
    /// known, and otherwise becomes the last valid value. A missing sample is replaced by a new raw
    /// sample holding that value, with the data-added tag set to valid.
    /// </summary>
    private DataSample<double> AssignUpdatedValueForPreviouslyAdded(DataSample<double> currentSample,
        PreviousInformation previousInformation)
    {
        if (!previousInformation.Value.HasValue)
            return currentSample;

        return currentSample.IsMissing
            ? DataSampleHelper.CreateRaw<double>(currentSample.Time, previousInformation.Value.Value, true)
                .DuplicateWithTag("consistency_check_invalidation_data_added",
                    "valid")
            : currentSample.DuplicateWithValue(previousInformation.Value.Value);
    }

    /// <summary>
    /// Handles samples the model added earlier. A user sample on the date only loses the data-added
    /// tag. Otherwise the sample, refreshed to the last valid value, goes through the checkers. If
    /// none fires and the series is already valid with a known value, the added sample is removed
    /// as no longer needed; otherwise it is marked valid.
    /// </summary>
    private SampleWithAction? AssignInformationForSampleAddedByModelForDate(DateTime dateTime,
        DataSample<double> currentSample, PreviousInformation previousInformation,
        List<InvalidationConditionsChecker> validators)
    {
        if (GateDataCoherenceModelUtils.IsSampleUserAndOnTime(currentSample, dateTime))
        {
            previousInformation.Update(currentSample);
            return new SampleWithAction(
                currentSample.DuplicateWithTagRemoved("consistency_check_invalidation_data_added"),
                2, previousInformation)
            {
                Reason = "Remove consistency_check_invalidation_data_added from user sample"
            };
        }

        var updatedSample = AssignUpdatedValueForPreviouslyAdded(currentSample, previousInformation);

        var sampletoInvalidateWithRule = AssignInvalidateSampleIfInvalidStatus(validators, updatedSample, dateTime);

        if (sampletoInvalidateWithRule != null)
            return AssignSampleWithActionForPreviouslyAddedWhenSampleIsToInvalidate(currentSample,
                sampletoInvalidateWithRule, updatedSample, previousInformation);

        // The state is passed on unchanged, since the series' validity did not change.
        if (previousInformation.Value.HasValue && previousInformation.IsValid)
            return new SampleWithAction(currentSample, 1,
                previousInformation){Reason = "Remove previously added sample"};

        // Changes the shared state object in place; the caller then carries this same object
        // forward.
        previousInformation.IsValid = true;
        var action = GateDataCoherenceModelUtils.AssignUpdateAction(currentSample);
        return new SampleWithAction(updatedSample.DuplicateWithValidity(true), action, previousInformation)
        {
            Reason = "Update previously added sample validity"
        };
    }

    #endregion

    /// <summary>
    /// Checkers are tried in list order, and the first one that is triggered and whose condition
    /// holds wins and supplies its name as the rule. Each visited checker first moves its trigger
    /// cursors to the date; checkers after a match are not advanced for this date.
    /// </summary>
    private SampleToInvalidateWithInvalidationRule? AssignInvalidateSampleIfInvalidStatus(
        List<InvalidationConditionsChecker> invalidationConditionCheckers, DataSample<double> sample,
        DateTime dateTime)
    {
        foreach (var validator in invalidationConditionCheckers)
        {
            validator.UpdateCurrentSample(dateTime);
            if (!validator.IsTriggered(dateTime) || !validator.IsConditionFilled(sample, dateTime))
                continue;
            // A missing sample keeps its flags and is only moved to the date; any other sample is
            // moved and marked invalid.
            DataSample<double> sampletoInvalidate = sample.IsMissing
                ? sample.DuplicateWithTime(dateTime)
                : sample.DuplicateWithTime(dateTime).DuplicateWithValidity(false);

            return new SampleToInvalidateWithInvalidationRule
                {SampleToInvalidate = sampletoInvalidate, InvalidationRule = validator.Name};
        }

        return null;
    }

    #region InitialPreviousInformation

    /// <summary>
    /// Builds the starting state from one valid and one invalid non-missing sample, each looked up
    /// for the instant one second before start. With neither, the state is valid with no value and
    /// nothing is prepended. With both, the value comes from the valid sample, while the validity
    /// and the prepended sample come from the later of the two, with equal times favouring the
    /// valid one. For example, valid 4 at 09:00 and invalid at 09:30 give IsValid false and Value
    /// 4.
    /// </summary>
    private async Task<(DataSample<double>? sampleToPrepend, PreviousInformation previousInformation)> RetrieveInitialPreviousInformationAsync(ScalarTimeSeries serie, DateTime start,
        CancellationToken cancellationToken)
    {
        PreviousInformation previousInformation = new PreviousInformation{IsValid = true, Value = null}; 
        // The lookups target the instant one second before start, not start itself.
        var corrigedStart = start.AddSeconds(-1);
        DataSample<double>? sampleToPrepend = null;
        
        var previousValidSample = await serie.GetDataSampleAsync(
            new InstantTimeSeriesQuery(corrigedStart) { IsValid = true, IsMissing = false }, cancellationToken);
        cancellationToken.ThrowIfCancellationRequested();
        var previousInvalidSample = await serie.GetDataSampleAsync(
            new InstantTimeSeriesQuery(corrigedStart) { IsValid = false, IsMissing = false }, cancellationToken);
        cancellationToken.ThrowIfCancellationRequested();
            
        if (previousValidSample != null && previousInvalidSample == null)
        {
            previousInformation.IsValid = true;
            previousInformation.Value = previousValidSample.Value;
            sampleToPrepend = previousValidSample;
        }
        else if( previousInvalidSample != null && previousValidSample == null)
        {
            // Only an invalid sample is known, so no value is recorded. A later trigger-only date
            // that re-validates will therefore create a missing sample.
            previousInformation.IsValid = false;
            sampleToPrepend = previousInvalidSample;
        }
        else if (previousInvalidSample != null && previousValidSample != null)
        {
            previousInformation.Value = previousValidSample.Value;
            if (previousInvalidSample.Time > previousValidSample.Time)
            {
                previousInformation.IsValid = false;
                sampleToPrepend = previousInvalidSample;
            }
            else
            {
                previousInformation.IsValid = true;
                sampleToPrepend = previousValidSample;
            }
        }

        return (sampleToPrepend, previousInformation);
    }
    #endregion

    #region Create Query Info

    /// <summary>
    /// Loads each trigger series together with the previous and next valid samples around [start,
    /// end], and wraps each one with its single numeric condition. Triggers with no samples are
    /// dropped, which keeps every stored cursor array non-empty. If all of them are dropped,
    /// IsTriggered returns false for that checker.
    /// </summary>
    private async Task<List<SamplesWithNumericConditions>> CreateSeriesWithConditionAndSamples(
        TriggerSerie[] seriesWithCondition,
        DateTime start, DateTime end, CancellationToken cancellationToken)
    {
        var samplesForExternalSeries = new List<SamplesWithNumericConditions>();
        foreach (var serieWithCondition in seriesWithCondition)
        {
            var samplesForExternalSerie =
                await serieWithCondition.Serie.GetDataSamplesWithPreviousAndNextValidAsync(start, end, true,
                    cancellationToken);

            if (samplesForExternalSerie.Any())
                samplesForExternalSeries.Add(new SamplesWithNumericConditions(samplesForExternalSerie,
                    new[] { serieWithCondition.NumericCondition }));
        }

        return samplesForExternalSeries;
    }

    #endregion

    #region Search for max end tree

    /// <summary>
    /// Starts from EndTime and extends it to the latest sample of the series itself, including any
    /// next valid sample fetched after the range. Then, for each trigger: if it has a sample at or
    /// after EndTime, its latest sample can push maxEnd further; if not, maxEnd is set to the
    /// current UTC time, replacing whatever value was found so far.
    /// </summary>
    private async Task<DateTime> GetMaxDateAsync(
        GateDataCoherenceModelQuery.AggregatedGateDataCoherenceValidationQuery aggregatedQuery,
        CancellationToken cancellationToken)
    {
        var samples = await aggregatedQuery.InternalSerie
            .GetDataSamplesWithPreviousAndNextValidAsync(aggregatedQuery.StartTime, aggregatedQuery.EndTime, true,
                cancellationToken)
            .ConfigureAwait(false);

        var maxEnd = aggregatedQuery.EndTime;

        if (samples.Any())
        {
            maxEnd = maxEnd.Max(samples.Max(d => d.Time));
        }

        foreach (var query in aggregatedQuery.Queries)
        {
            foreach (var serieWithCondition in query.Triggers)
            {
                // When the range is a single instant, the trigger query's end is pushed one second
                // later so that it covers an interval.
                var end = aggregatedQuery.StartTime == aggregatedQuery.EndTime
                    ? aggregatedQuery.EndTime.AddSeconds(1)
                    : aggregatedQuery.EndTime;
                var samplesForExternalSerie = await serieWithCondition.Serie
                    .GetDataSamplesWithPreviousAndNextValidAsync(aggregatedQuery.StartTime, end, true, cancellationToken)
                    .ConfigureAwait(false);

                if (samplesForExternalSerie.Any(sample => sample.Time >= aggregatedQuery.EndTime))
                {
                    var maxEndCandidate = samplesForExternalSerie.Max(d => d.Time);
                    if (maxEndCandidate > maxEnd)
                        maxEnd = maxEndCandidate;
                }
                else
                {
                    // Needs timeService, which ExecuteTask assigns before the run.
                    maxEnd = timeService.GetCurrentUtcTime().TruncateMillisecond();
                }
            }
        }

        return maxEnd;
    }

    #endregion

    #region CreateInvalidationConditionsCheckers
    /// <summary>
    /// Starts one load per query at once and blocks until all of them finish. The resulting list
    /// follows the order of aggregatedQuery.Queries, which sets checker priority in
    /// AssignInvalidateSampleIfInvalidStatus. If any load fails, Task.WaitAll throws an
    /// AggregateException, and the caller's catch records the query as a fault.
    /// </summary>
    private List<InvalidationConditionsChecker> CreateInvalidationConditionsCheckers(
    GateDataCoherenceModelQuery.AggregatedGateDataCoherenceValidationQuery aggregatedQuery, 
    DateTime start, 
    DateTime end, 
    CancellationToken cancellationToken)
    {
        Task<InvalidationConditionsChecker>[] invalidationConditionsCheckersTask = aggregatedQuery.Queries.Select(async q => new InvalidationConditionsChecker
        {
            NumericConditions = q.NumericConditions,
            TriggerSeriesWithSamples = await CreateSeriesWithConditionAndSamples(q.Triggers, start, end, cancellationToken),
            Name = q.Name
        }).ToArray();

        Task[] tasks = invalidationConditionsCheckersTask;
        Task.WaitAll(tasks);

        var invalidationConditionsCheckers = invalidationConditionsCheckersTask.Select(t => t.Result).ToList();

        return invalidationConditionsCheckers;
    }
    #endregion
    #endregion

    #endregion
    #endregion
    #region Local Model Classes

    /// <summary>
    /// Sorts actions by integer code. Code 2 goes to updates only when the sample differs from the
    /// current owner sample, 1 goes to removals and 3 to remove-then-add. Code 0, and a code 2
    /// equal to the current sample, are dropped.
    /// </summary>
    private sealed record InvalidationResults
    {
        internal List<SampleWithAction> SamplesToUpdate { get; set; } = new();
        internal List<SampleWithAction> SamplesToRemove { get; set; } = new();
        internal List<SampleWithAction> SamplesToRemoveThenAdd { get; set; } = new();
        
        internal void AddSampleWithAction(SampleWithAction resultSampleWithAction, DataSample<double> currentSample)
        {
            if (resultSampleWithAction.Action == 2 && !GateDataCoherenceModelUtils.AreSamplesSimilar(resultSampleWithAction.Sample, currentSample))
            {
                SamplesToUpdate.Add(resultSampleWithAction);
                return;
            }
            
            if (resultSampleWithAction.Action == 1)
            {
                SamplesToRemove.Add(resultSampleWithAction);
                return;
            }

            if (resultSampleWithAction.Action == 3)
            {
                SamplesToRemoveThenAdd.Add(resultSampleWithAction);
            }
        }
    }
    
    /// <summary>
    /// Holds one decision for one date: the sample to write, its action code, a reason and rule
    /// used for tracing, and the state to carry to the next date.
    /// </summary>
    private sealed record SampleWithAction
    {
        public int Action { get; init; }
        public string Reason { get; init; }
        public string InvalidationRule { get; init; }
        public DataSample<double> Sample { get; init; }
        public PreviousInformation PreviousInformation { get; init; }

        /// <summary>
        /// Takes the rule name from the checker that fired; the other constructor sets an empty
        /// rule.
        /// </summary>
        public SampleWithAction(SampleToInvalidateWithInvalidationRule sample, int action, PreviousInformation previousInformation)
        {
            Sample = sample.SampleToInvalidate;
            Action = action;
            PreviousInformation = previousInformation;
            InvalidationRule = sample.InvalidationRule;
        }

        public SampleWithAction(DataSample<double> sample, int action, PreviousInformation previousInformation)
        {
            Sample = sample;
            Action = action;
            PreviousInformation = previousInformation;
            InvalidationRule = string.Empty;
        }
    }

    /// <summary>
    /// Running state of the walk. Value is the last valid non-missing value, and IsValid is the
    /// validity reached so far.
    /// </summary>
    private sealed class PreviousInformation
    {
        public double? Value { get; set; }
        public bool IsValid { get; set; }

        /// <summary>
        /// Validity always follows the sample, but the value changes only for a valid non-missing
        /// sample. For example, an invalid 9 after a valid 5 gives IsValid false and Value 5.
        /// </summary>
        public void Update(DataSample<double> currentSample)
        {
            IsValid = currentSample.IsValid;
            if (currentSample is { IsValid: true, IsMissing: false })
                Value = currentSample.Value;
        }
    }

    /// <summary>
    /// Represents one aggregated rule: trigger series that must all meet their conditions at a
    /// date, plus NumericConditions applied to the sample being validated.
    /// </summary>
    private sealed class InvalidationConditionsChecker
    {
        internal string Name { get; set; }
        internal Func<double, bool>[] NumericConditions { get; set; }
        internal List<SamplesWithNumericConditions> TriggerSeriesWithSamples { get; set; }

        internal void UpdateCurrentSample(DateTime dateTime)
        {
            TriggerSeriesWithSamples.ForEach(css => css.UpdateCurrentValidSample(dateTime));
        }

        internal bool IsTriggered(DateTime dateTime)
        {
            // Requires at least one stored trigger, and the current valid sample of every trigger
            // must satisfy its condition.
            return TriggerSeriesWithSamples.Any() && TriggerSeriesWithSamples.All(css => css.GetNumericConditionResultForCurrentSample(dateTime));
        }

        /// <summary>
        /// A sample later than the date never fills the condition, and a missing sample always
        /// does. Otherwise one matching numeric condition is enough, so an empty condition array
        /// never matches.
        /// </summary>
        internal bool IsConditionFilled(DataSample<double> sample, DateTime time)
        {
            if (sample.Time > time)
            {
                return false;
            }

            return sample.IsMissing || NumericConditions.Any(nc => nc.Invoke(sample.Value));
        }
    }

    /// <summary>
    /// Forward-only cursor over a sample array that must not be empty. Both update methods scan
    /// from the current index, so dates must arrive in ascending order.
    /// </summary>
    private sealed class SamplesWithNumericConditions
    {
        private readonly Func<double, bool>[] numericConditions;
        private readonly DataSample<double>[] samples;
        private int currentSampleIndex;

        public SamplesWithNumericConditions(DataSample<double>[] samples, Func<double, bool>[] numericConditions)
        {
            this.samples = samples;
            this.numericConditions = numericConditions;
            currentSampleIndex = 0;
        }

        internal IEnumerable<DateTime> AllSamplesDates => samples.Select(s => s.Time);

        internal DataSample<double> CurrentSample => samples[currentSampleIndex];

        /// <summary>
        /// Moves to the latest valid sample at or before the date. The scan stops at the last
        /// element and remembers the last valid index it passed, falling back to the starting index
        /// if none was valid. For example, with times 1 valid, 2 invalid and 3 valid and a date of
        /// 2.5, the scan ends at index 2, whose time 3 is later, so the cursor lands on index 0.
        /// Index 0 is kept even when the first sample is invalid or later than the date.
        /// </summary>
        internal void UpdateCurrentValidSample(DateTime dateTime)
        {
            var potentialValidSampleIndex = currentSampleIndex;
            int index;
            for (index = currentSampleIndex;
                 index < samples.Length - 1 && samples[index].Time < dateTime;
                 index++)
            {
                if (samples[index].IsValid)
                {
                    potentialValidSampleIndex = index;
                }
            }

            if (index == 0)
            {
                currentSampleIndex = index;
            }
            else if (samples[index].Time > dateTime)
            {
                currentSampleIndex = potentialValidSampleIndex;
            }
            else
            {
                if (samples[index].IsValid)
                {
                    currentSampleIndex = index;
                }
                else
                {
                    currentSampleIndex = potentialValidSampleIndex;
                }
            }
        }

        /// <summary>
        /// Moves to the last sample at or before the date, whatever its validity, or stays on index
        /// 0 when every sample is later. For example, with times 1, 3 and 5, a date of 4 lands on
        /// time 3 and a date of 6 on time 5.
        /// </summary>
        internal void UpdateCurrentSample(DateTime dateTime)
        {
            int index;
            for (index = currentSampleIndex;
                 index < samples.Length - 1 && samples[index].Time < dateTime;
                 index++)
            {
            }

            if (index == 0)
            {
                currentSampleIndex = 0;
            }
            else if (samples[index].Time > dateTime)
            {
                currentSampleIndex = index - 1;
            }
            else
            {
                currentSampleIndex = index;
            }
        }

        /// <summary>
        /// Used only for trigger cursors; the owner cursor has null conditions and never calls
        /// this. It returns false when the cursor stayed on an index-0 sample later than the date.
        /// </summary>
        internal bool GetNumericConditionResultForCurrentSample(DateTime time)
        {
            if (CurrentSample.Time > time)
            {
                return false;
            }

            return numericConditions.Any(nc => nc.Invoke(CurrentSample.Value));
        }
    }

    /// <summary>
    /// A mutable pair, so the Assign methods can replace the flagged sample before wrapping it in a
    /// SampleWithAction.
    /// </summary>
    private sealed class SampleToInvalidateWithInvalidationRule
    {
        internal DataSample<double> SampleToInvalidate { get; set; }
        internal string InvalidationRule { get; set; }
    }

    #endregion
    #endregion
}
