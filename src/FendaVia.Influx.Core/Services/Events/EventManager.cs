/*
 * Detects, stores and queries events by driving the configured data generators. Start registers
 * each generator's time-series dependencies with the tracker manager and collects its content
 * providers. It then launches a background loop that polls each generator's change set, runs the
 * generator over those changes and commits the change set. RecomputeAllEvents replays a whole time
 * range over the dependencies gathered in Start, under the same lock as the loop, so the two never
 * run at once. Get and GetList read persisted records, splitting or cloning the query according to
 * the global filtering options, and Get rebuilds them into Event objects.
 */
namespace FendaVia.Influx.Events
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Transactions;
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Execution;

    /// <summary>
    /// Implementation of <see cref="IEventManager"/> interface to manage <see cref="Event" />.
    /// </summary>
    public sealed class EventManager : IEventManager, IService
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
        private readonly IEventRepository repository;
        private readonly IEventManagerConfiguration configuration;
        private readonly Dictionary<Guid, IEventDataGenerator> generators;
        private readonly IExecutionEntityStore entityStore;
        private readonly IEventWorkflowManager worflowManager;
        private readonly ITimeSeriesTrackerManager timeSeriesTrackerManager;

        private Task task;
        /// <summary>
        /// Held by both the background loop and RecomputeAllEvents, so a recompute waits for a
        /// running poll pass to finish and the other way round.
        /// </summary>
        private readonly object computeSync = new object();
        /// <summary>
        /// Cancelled by Stop and never reset: once cancelled, the token stays cancelled.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Delay in milliseconds between two polling passes of the background loop.
        /// </summary>
        private readonly int detectionLoopDelay = 5000;
        /// <summary>
        /// Filled by Start with the dependencies of every generator; until Start runs it is empty,
        /// so RecomputeAllEvents builds empty change lists.
        /// </summary>
        private readonly List<ITimeSeriesBase> registeredDependencies = new List<ITimeSeriesBase>();

        private readonly List<EventContentPoviderRegistration> contentProviders =
            new List<EventContentPoviderRegistration>();

        /// <summary>
        /// Initializes a new instance of the <see cref="EventManager"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="repository">The repository.</param>
        /// <param name="worflowManager">The worflowManager.</param>
        /// <param name="timeSeriesTrackerManager">The timeSeriesTrackerManager.</param>
        /// <param name="entityStore">The entityStore.</param>
        public EventManager(
            IEventManagerConfiguration configuration,
            IEventRepository repository,
            IEventWorkflowManager worflowManager,
            ITimeSeriesTrackerManager timeSeriesTrackerManager,
            IExecutionEntityStore entityStore)
        {
            ValidationHelper.IsNotNull(configuration);
            ValidationHelper.IsNotNull(timeSeriesTrackerManager);
            this.entityStore = entityStore;
            this.configuration = configuration;
            this.repository = repository;
            this.worflowManager = worflowManager;
            this.timeSeriesTrackerManager = timeSeriesTrackerManager;

            // ToDictionary throws on a repeated key, so every configured generator needs a
            // distinct Id.
            this.generators = this.configuration.Generators
                .ToDictionary(g => g.Id, g => g);

            this.repository.InitializeDataGenerators(this.generators.Values);
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            foreach (var generator in this.configuration.Generators)
            {
                // The tracker gets the dependencies under the generator's Id, which is the key the
                // loop later passes to GetChanges.
                var dataGeneratorProperties = generator.GetTimeSeriesDependencies(this.configuration, this.entityStore);
                var dependencies = dataGeneratorProperties.TimeSeriesDependencies;
                this.timeSeriesTrackerManager.RegisterDependencies(
                    generator.Id, dependencies);
                this.registeredDependencies.AddRange(dependencies);
                this.contentProviders.AddRange(dataGeneratorProperties.ContentProviders);
            }

            // The loop is started only after all dependencies are registered, so its first poll
            // already sees them.
            this.task = Task.Factory.StartNew(
                () =>
                {
                    this.ProcessDataSamplesChanges();
                });
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            // Cancelling signals the token's wait handle, so the loop wakes at once instead of
            // waiting out the delay, and Wait blocks until the current pass has ended.
            this.cancellationTokenSource.Cancel();

            if (this.task != null)
            {
                this.task.Wait();
            }
        }

        /// <summary>
        /// Gets the specified query.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>An array of <see cref="Event"/>.</returns>
        public Event[] Get(EventQuery query)
        {
            var eventInfos = this.GetList(query);
            var list = new List<Event>();
            foreach (var eventInfo in eventInfos)
            {
                // A failure on one record is traced as a warning and only that record is skipped;
                // the others are still returned.
                try
                {
                    var entity = this.entityStore.GetEntity(eventInfo.EntityId);
                    IEventDataGenerator generator = null;
                    this.generators.TryGetValue(eventInfo.DataGeneratorId, out generator);
                    // Records whose entity is not in the store, whose generator Id is not
                    // configured, or whose definition is unknown are dropped without a trace.
                    if (entity != null && generator != null)
                    {
                        var definition = EventDefinition.TryGet(eventInfo.DefinitionId);
                        if (definition != null)
                        {
                            var @event = new Event(eventInfo, definition, generator, entity);
                            // Clearing first ensures the event ends up with exactly the record's
                            // occurrences, whatever the constructor may have set.
                            @event.ClearOccurrences();

                            foreach (var occurrence in eventInfo.Occurrences)
                            {
                                @event.AddOccurrence(occurrence);
                            }

                            list.Add(@event);
                        }
                    }
                }
                catch (Exception e)
                {
                    TraceSource.TraceWarning(
                        EventsResources.ProcessDataSamplesChangesGeneralFailure.FormatCurrentCulture(e.Message));
                }
            }

            // Only sorting by definition name is applied here; for other criteria the list keeps
            // the order the repository calls returned.
            if (query.SortCriteria == EventQuerySortCriteria.DefinitionName)
            {
                list = list.OrderBy(e => e.Definition.Name.Value, query.SortOrder).ToList();
            }

            return list.ToArray();
        }

        /// <summary>
        /// Gets the information about the events for the specified query.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>The event informations.</returns>
        public IEventPersistenceInfo[] GetList(EventQuery query)
        {
            // Without filtering options the query goes to the repository unchanged, in a single
            // call.
            if (InfluxAsyncQueryOptions.DataFilteringOptions is null)
            {
                return this.repository.Get(query);
            }

            var queries = new List<EventQuery>();

            if (InfluxAsyncQueryOptions.DataFilteringOptions.HasFilteringOnSources(query))
            {
                queries.AddRange(this.GetIntervalQueryFromSource(query));
            }
            else
            {
                // A clone is used so that the definitions appended below never change the caller's
                // query.
                var deepClone = ReflectionHelper.DeepClone(query);
                queries.AddRange(new[] { deepClone });
            }

            if (InfluxAsyncQueryOptions.DataFilteringOptions.HasFilteringOnEventTypes())
            {
                List<string> eventTypes = InfluxAsyncQueryOptions.DataFilteringOptions.EventTypes;
                var eventDefinitions = GetFilteredEventDefinitions(eventTypes);

                // Every query, whether one per interval or the single clone, gets the same
                // definitions appended.
                queries.ForEach(a => a.Definitions.AddRange(eventDefinitions));
            }

            var results = new List<IEventPersistenceInfo>();
            // Results are concatenated in query order with no removal of duplicates.
            queries.ForEach(d => results.AddRange(this.repository.Get(d)));
            return results.ToArray();
        }

        /// <summary>
        /// Change event status.
        /// </summary>
        /// <param name="event">The event.</param>
        /// <param name="changeInfo">The new status.</param>
        public void ChangeStatus(Event @event, EventStatusChangeInfo changeInfo)
        {
            // The workflow sees the event with its new status and the manual flag before it is
            // saved.
            @event.ChangeStatus(changeInfo.NewStatus);
            @event.ManuallyChanged = true;
            this.worflowManager.ProcessEvent(@event);
            // If Save throws, the scope is disposed without Complete and the transaction is rolled
            // back.
            using (var scope = new TransactionScope())
            {
                this.repository.Save(@event);
                scope.Complete();
            }
        }

        /// <summary>
        /// Recompute all event in all DataGenerator on specified time interval.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        public void RecomputeAllEvents(DateTime startTime, DateTime endTime)
        {
            lock (this.computeSync)
            {
                foreach (var generator in this.configuration.Generators)
                {
                    // After Stop this throws OperationCanceledException to the caller, and the
                    // remaining generators are not processed.
                    this.cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    // Every generator receives a change for every registered dependency, including
                    // those of other generators, each spanning the whole requested range.
                    var changes = registeredDependencies.Select(c =>
                        new TimeSeriesDataSamplesChange(c, startTime, endTime)).ToList();
                    // All changes share startTime, so they are either all kept or all removed: for
                    // example, a startTime one hour in the future leaves an empty list.
                    if (InfluxEnvironment.IsRealTimeMode)
                    {
                        var changesAfterRealTime =
                            changes.Where(c => c.StartTime > DateTime.UtcNow).ToList();
                        changes.RemoveItems(changesAfterRealTime);
                    }

                    var context = new EventDataGeneratorContext(
                        this,
                        this.repository,
                        this.worflowManager,
                        this.cancellationTokenSource.Token,
                        changes);

                    // Exceptions from a generator are not caught here; they leave the method and
                    // skip the generators after it.
                    generator.ProcessData(context);
                }
            }
        }

        /// <summary>
        /// Gets the registration list for an event entity details. 
        /// </summary>
        /// <param name="event">The event.</param>
        /// <returns>An array of <see cref="EventContentPoviderRegistration"/>.</returns>
        public EventContentPoviderRegistration[] GetClientEventEntityDetailsProvider(Event @event)
        {
            var eventDefinitionId = @event.Definition.Id;
            var entityType = @event.Entity.GetType();
            // The walk goes from the runtime type up to object, and the first type with any
            // matching registration wins: an entity of type B deriving from A, with registrations
            // only for A, gets A's list. It returns null if no type matches.
            for (var type = entityType; type != null; type = type.BaseType)
            {
                var list = this.contentProviders.Where(
                    v => v.EntityType == type && v.EventDefinition.Id == eventDefinitionId).ToArray();

                if (list.Length > 0)
                {
                    return list;
                }
            }

            return null;
        }

        internal IReadOnlyCollection<EventDefinition> GetFilteredEventDefinitions(List<string> eventTypesFilter)
        {
            var eventTypes = this.entityStore.GetEntities<EventType>().ToList();
            var eventDefinitions = new List<EventDefinition>();

            foreach (var filterType in eventTypesFilter)
            {
                // SingleOrDefault throws if two event types share the mnemonic. A filter first
                // matches a custom type's mnemonic and only then a standard type name; a filter
                // matching neither is ignored.
                var eventType = eventTypes.SingleOrDefault(e => e.Mnemonic == filterType);
                if (eventType != null)
                {
                    eventDefinitions.AddRange(EventDefinition.FromEventType(eventType.Id));
                }
                else if (Enum.TryParse<StandardEventTypes>(filterType, out var standardEventType))
                {
                    eventDefinitions.AddRange(EventDefinition.FromStandardEventType(standardEventType));
                }
            }

            return eventDefinitions.ToReadOnlyCollection();
        }

        private IEnumerable<EventQuery> GetIntervalQueryFromSource(EventQuery query)
        {
            var queries = new List<EventQuery>();

            // Both query times must be set here, since Nullable.Value throws otherwise.
            var workingIntervals =
                InfluxAsyncQueryOptions.DataFilteringOptions.GetIntervalsFromSource(query.StartTime.Value, query.EndTime.Value);

            foreach (var workingInterval in workingIntervals)
            {
                var deepClone = ReflectionHelper.DeepClone(query);
                deepClone.EndTime = workingInterval.End;
                deepClone.StartTime = workingInterval.Start;
                queries.AddRange(new[] { deepClone });
            }

            return queries;
        }

        private void ProcessDataSamplesChanges()
        {
            // WaitOne returns false after the delay, which runs a pass, and true once cancelled,
            // which ends the loop; the first pass therefore runs one delay after Start.
            while (!this.cancellationTokenSource.Token.WaitHandle.WaitOne(this.detectionLoopDelay))
            {
                try
                {
                    lock (this.computeSync)
                    {
                        foreach (var generator in this.configuration.Generators)
                        {
                            this.cancellationTokenSource.Token.ThrowIfCancellationRequested();
                            var changeSet = this.timeSeriesTrackerManager.GetChanges(generator.Id);
                            // An empty change set skips processing but is still committed below.
                            if (changeSet.Changes.Count > 0)
                            {
                                var changes =
                                    changeSet.Changes.Select(c =>
                                        new TimeSeriesDataSamplesChange(c.TimeSeries, c.StartTime, c.EndTime))
                                        .ToList();
                                if (InfluxEnvironment.IsRealTimeMode)
                                {
                                    var changesAfterRealTime =
                                        changes.Where(c => c.StartTime > DateTime.UtcNow).ToList();
                                    changes.RemoveItems(changesAfterRealTime);
                                }

                                var context = new EventDataGeneratorContext(
                                    this,
                                    this.repository,
                                    this.worflowManager,
                                    this.cancellationTokenSource.Token,
                                    changes);

                                try
                                {
                                    generator.ProcessData(context);
                                }
                                catch (Exception ex) when (!this.cancellationTokenSource.IsCancellationRequested)
                                {
                                    TraceSource.TraceError(
                                        EventsResources.ProcessDataSamplesChangesGeneralFailure.FormatCurrentCulture(
                                            ex.Message));
                                    TraceSource.TraceException(ex);
                                    continue;
                                }
                            }

                            // The commit happens only after a successful ProcessData or an empty
                            // change set.
                            this.timeSeriesTrackerManager.CommitChangeSet(changeSet);
                        }
                    }
                }
                catch (Exception e)
                {
                    // This also traces the OperationCanceledException thrown on Stop; the loop
                    // then returns to WaitOne, which returns true at once and ends it.
                    TraceSource.TraceError(
                        EventsResources.ProcessDataSamplesChangesGeneralFailure.FormatCurrentCulture(
                            e.Message));
                    TraceSource.TraceException(e);
                }
            }
        }
    }
}
