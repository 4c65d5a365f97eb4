/*
 * Detects events for each pairing of entity and event definition that the configured entity event
 * factories register, re-running detection only where a source time series has changed.
 * GetTimeSeriesDependencies must run first: it collects the registered instances and builds the
 * map from each source series to the instances that read it. ProcessData joins the context's data
 * sample changes against that map and merges the changed time ranges for each instance. Each
 * instance then gets a compute window widened around existing open and finished events, its
 * detection method runs, and any detected data goes to one EventComputeManager shared across the
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using FendaVia.Em2s.TimeSeries;
using System.Linq.Expressions;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Data generator that computes entity events.
    /// </summary>
    public class EntityEventDataGenerator : EventDataGenerator
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        private static readonly Guid identifier = new Guid("36C4AE34-3A7A-47F9-B25C-72DC4FEC88D1");

        private readonly IEventManagerConfiguration eventManagerConfiguration;

        /// <summary>
        /// Filled only by GetTimeSeriesDependencies through AddRange, so a second call appends to
        /// what is already here rather than replacing it.
        /// </summary>
        private readonly List<EventDefinitionInstance> computeMethods = new List<EventDefinitionInstance>();


        /// <summary>
        /// Empty until GetTimeSeriesDependencies replaces it, so ProcessData run before that call
        /// finds no matches and detects nothing.
        /// </summary>
        private Dictionary<TimeSeriesBase, List<EventDefinitionInstance>> computeMethodsByTimeSeries = new Dictionary<TimeSeriesBase, List<EventDefinitionInstance>>();



        /// <summary>
        /// Initializes a new instance of the <see cref="EntityEventDataGenerator"/> class.
        /// </summary>
        /// <param name="eventManagerConfiguration">THe event manager configuration.</param>
        public EntityEventDataGenerator(IEventManagerConfiguration eventManagerConfiguration)
            : base(identifier, LocalizableString.FromResource(() => EventsResourcesUI.EntityEventDataGenerator))
        {
            this.eventManagerConfiguration = eventManagerConfiguration;
        }



        /// <summary>
        /// Processes the data by the given context.
        /// </summary>
        /// <param name="context">The context.</param>
        protected override void ProcessData(EventDataGeneratorContext context)
        {
            TraceSource.TraceInformation(EventsResources.ProcessingEntityEventData);

            // The inner join drops changes for series that no instance reads, and yields one row
            // per change, so a series that changed twice produces two rows.
            var methodsWithSamples = from meth in this.computeMethodsByTimeSeries
                                     join change in context.DataSampleChanges on meth.Key equals change.TimeSeries
                                     select new { Events = meth.Value, change.StartTime, change.EndTime, change.TimeSeries };
            // Keyed by instance so that an instance fed by several changed series is detected
            // once. For example, if series A changed 10:00–11:00 and series B changed 10:30–12:00,
            // and both feed instance X, X gets a single item covering 10:00–12:00.
            var definitions = new Dictionary<EventDefinitionInstance, EventChangeItem>();

            foreach (var item in methodsWithSamples)
            {
                foreach (var instance in item.Events)
                {
                    EventChangeItem change = null;
                    if (!definitions.TryGetValue(instance, out change))
                    {
                        change = new EventChangeItem(instance, item.StartTime, item.EndTime);
                        definitions.Add(instance, change);
                    }
                    else
                    {
                        // Widens to one covering span rather than keeping separate ranges, so any
                        // gap between disjoint changes is recomputed too.
                        change.AddTimes(item.StartTime, item.EndTime);
                    }
                }
            }

            this.ProcessEventDefinitions(context, definitions.Values.ToList());

            TraceSource.TraceInformation(EventsResources.EndOfProcessingEntityEventData);
        }



        /// <summary>
        /// Gets the time series generator dependencies configuration.
        /// </summary>
        /// <param name="configuration">The time series generator manager configuration.</param>
        /// <returns>The time series generator dependencies configuration.</returns>
        protected override EventDataGeneratorConfiguration GetTimeSeriesDependencies(IEventManagerConfiguration configuration, IExecutionEntityStore executionStore)
        {
            // Factories register their instances and event details content providers on this
            // object; both are read back after the loop.
            var dependencies = new EntityEventDependenciesConfiguration(
                this.eventManagerConfiguration,
                executionStore.GetService<Hierarchies.IHierarchyService>(),
                executionStore.GetService<IInfluxSettingsService>());

            foreach (var method in configuration.EntityEventFactories)
            {
                // Each factory registers its instances here through RegisterEvent.
                method.InitializeEventDependencies(executionStore, dependencies);
            }

            this.computeMethods.AddRange(dependencies.Instances);

            // Groups every source of every instance by the series itself, then lists each instance
            // that reads that series; Distinct removes repeated entries of the same instance from
            // computeMethods.
            var dependenciesQuery = from t in this.computeMethods
                                    from s in t.Sources
                                    group s by s into ts
                                    select new
                                    {
                                        TimeSeries = ts.Key,
                                        Events = (from c in this.computeMethods
                                                  where c.Sources.Contains(ts.Key)
                                                  select c).Distinct().ToList()
                                    };

            // Keys are unique because each comes from one group.
            this.computeMethodsByTimeSeries = dependenciesQuery.ToDictionary(e => e.TimeSeries, e => e.Events);

            // The flattened source list keeps a series once per instance that reads it, so shared
            // series appear more than once.
            return new EventDataGeneratorConfiguration(
                this.computeMethods.SelectMany(e => e.Sources).ToList(),
                dependencies.ContentPoviders);
        }


        private void ProcessEventDefinitions(EventDataGeneratorContext context, List<EventChangeItem> changes)
        {
            // One manager handles the detected data of every change in this pass.
            EventComputeManager computeManager = new EventComputeManager(context, this);

            foreach (var change in changes)
            {
                // Cancellation is checked between instances; a single detection run is only
                // cancellable through the token passed in its compute context.
                context.CancellationToken.ThrowIfCancellationRequested();

                TraceSource.TraceVerbose(StringHelper.FormatCurrentCulture(EventsResources.ProcessingEntityEventChanges, change.EventInstance.Entity, change.EventInstance.Definition.Name, change.StartTime, change.EndTime));
                ProcessEventDefinition(context, computeManager, change);
            }
        }



        private void ProcessEventDefinition(EventDataGeneratorContext context, EventComputeManager computeManager, EventChangeItem change)
        {
            // Pads the changed span by CloseDuration on both sides. A change from 10:00 to 11:00
            // with a 15 minute CloseDuration gives a window from 9:45 to 11:15.
            var computeStartTime = change.StartTime - change.EventInstance.CloseDuration;
            var computeEndTime = change.EndTime + change.EventInstance.CloseDuration;

            // Finds events of this definition and entity that are still open, with no time filter.
            var queryInDetection = new EventQuery();
            queryInDetection.Status.Add(EventStatus.DetectionInProgress);
            queryInDetection.Status.Add(EventStatus.New);
            queryInDetection.Status.Add(EventStatus.Confirmed);
            queryInDetection.Definitions.Add(change.EventInstance.Definition);
            queryInDetection.Entities.Add((EntityBase)change.EventInstance.Entity);

            var existingEvents = context.EventManager.Get(queryInDetection).ToList();

            // Finds finished events of this definition and entity inside the padded window.
            var queryEnds = new EventQuery();
            queryEnds.StartTime = computeStartTime;
            queryEnds.EndTime = computeEndTime;
            queryEnds.Status.Add(EventStatus.Closed);
            queryEnds.Status.Add(EventStatus.Rejected);
            queryEnds.Status.Add(EventStatus.Over);
            queryEnds.Definitions.Add(change.EventInstance.Definition);
            queryEnds.Entities.Add((EntityBase)change.EventInstance.Entity);

            var overlappingEvents = context.EventManager.Get(queryEnds).ToList();

            var computeContext = new EntityEventDataComputeContext(context.CancellationToken, computeStartTime, computeEndTime);

            // Only the first open event returned is considered.
            var existingEventInDetection = existingEvents.FirstOrDefault();

            // When the open event began before the change, detection is widened back to the
            // event's start so that the event is recomputed as a whole.
            if (existingEventInDetection != null && existingEventInDetection.StartTime < change.StartTime)
            {
                computeContext.ExtendPeriod(existingEventInDetection.StartTime, existingEventInDetection.EndTime);
            }

            foreach (var existingEvent in overlappingEvents)
            {
                // A manually changed event widens the window only back to its end minus
                // CloseDuration rather than back to its start.
                if (existingEvent.ManuallyChanged)
                {
                    computeContext.ExtendPeriod(existingEvent.EndTime - change.EventInstance.CloseDuration, null);
                }
                else
                {
                    // Any other finished event is covered entirely, padded by CloseDuration on
                    // both sides.
                    computeContext.ExtendPeriod(existingEvent.StartTime - change.EventInstance.CloseDuration, existingEvent.EndTime + change.EventInstance.CloseDuration);
                }
            }

            // ToList runs the detection method immediately, including lazily yielding ones such as
            // the instant method wrapper.
            var eventData = change.EventInstance.ExecuteEventDataDetection(computeContext).ToList();

            // The compute manager is skipped when nothing was detected.
            if (eventData.Count > 0)
            {
                computeManager.ProcessEventData(change.EventInstance, eventData);
            }
        }

        /// <summary>
        /// Prefers the instance registered for both this definition and this entity, and otherwise
        /// falls back to the first instance with the same definition. Returns null when no
        /// registered instance has that definition.
        /// </summary>
        public override EventDefinitionInstance GetEventInstanceByDefinition(EventDefinition eventDefinition, EntityBase entity)
        {
            EventDefinitionInstance instance = null;

            if (entity != null)
            {
                // Matches by Id values, not by object references.
                instance = computeMethods.FirstOrDefault(x => x.Definition.Id == eventDefinition.Id && x.Entity.Id == entity.Id);
            }

            if (instance == null)
            {
                instance = computeMethods.FirstOrDefault(x => x.Definition.Id == eventDefinition.Id);
            }

            return instance;
        }




        /// <summary>
        /// Represents a change of events.
        /// </summary>
        private class EventChangeItem
        {
            /// <summary>
            /// Starts with the span of the first change seen for the instance; AddTimes widens it
            /// for later changes.
            /// </summary>
            public EventChangeItem(EventDefinitionInstance eventInstance, DateTime startTime, DateTime endTime)
            {
                this.EventInstance = eventInstance;
                this.StartTime = startTime;
                this.EndTime = endTime;
            }

            /// <summary>
            /// Gets the event instance.
            /// </summary>
            /// <value>The event instance.</value>
            public EventDefinitionInstance EventInstance { get; private set; }

            /// <summary>
            /// Gets the change start time.
            /// </summary>
            /// <value>The change start time.</value>
            public DateTime StartTime { get; private set; }

            /// <summary>
            /// Gets the change end time.
            /// </summary>
            /// <value>The change end time.</value>
            public DateTime EndTime { get; private set; }

            public void AddTimes(DateTime startTime, DateTime endTime)
            {
                // Keeps the earliest start and the latest end. Merging 10:30–12:00 into
                // 10:00–11:00 gives 10:00–12:00.
                this.StartTime = this.StartTime.Min(startTime);
                this.EndTime = endTime > this.EndTime ? endTime : this.EndTime;
            }
        }

        /// <summary>
        /// Represents the dependencies configuration for the entity event generator.
        /// </summary>
        private class EntityEventDependenciesConfiguration : IEntityEventDependencies
        {
            private readonly IEventManagerConfiguration eventManagerConfiguration;

            private readonly List<EventDefinitionInstance> instances = new List<EventDefinitionInstance>();

            public EntityEventDependenciesConfiguration(
                IEventManagerConfiguration eventManagerConfiguration,
                Hierarchies.IHierarchyService hierarchyService,
                IInfluxSettingsService influxSettingsService)
            {
                this.eventManagerConfiguration = eventManagerConfiguration;
                this.HierarchyService = hierarchyService;
                this.SettingsService = influxSettingsService;
                this.ContentPoviders = new List<EventContentPoviderRegistration>();
            }

            public List<EventDefinitionInstance> Instances
            {
                get
                {
                    return this.instances;
                }
            }

            public Hierarchies.IHierarchyService HierarchyService { get; }

            public IInfluxSettingsService SettingsService { get; }

            public List<EventContentPoviderRegistration> ContentPoviders { get; }

            public IEventDefinitionInstance RegisterEvent(IEntityBase entity, EventDefinition definition, EntityEventDataMethod method, params TimeSeriesBase[] sources)
            {
                // Resolves the event type from the standard event type only when none is set. This
                // writes to the shared definition object, and the type stays null when neither
                // value is set.
                if (definition.EventType == null)
                {
                    if (definition.StandardEventType.HasValue)
                        definition.EventType = this.eventManagerConfiguration.GetStandardEventType(definition.StandardEventType.Value);
                }

                // Null sources are dropped so that they never become keys in the series to
                // instance map.
                var instance = new EventDefinitionInstance(entity, definition, method, sources.Where(s => s != null).ToArray());
                instances.Add(instance);
                return instance;
            }

            /// <summary>
            /// These registrations are handed back to the base class through ContentPoviders in the
            /// generator configuration.
            /// </summary>
            public void RegisterEventDetailsContent(EventDefinition eventDefinition, Type entityType, Action<IInfluxEntity, Event, Client.EntityDetails> method)
            {
                this.ContentPoviders.Add(new EventContentPoviderRegistration(entityType, eventDefinition, method));
            }
        }



    }
}
