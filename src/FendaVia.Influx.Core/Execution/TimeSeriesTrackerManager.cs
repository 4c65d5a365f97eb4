/*
 * Tracks, for each owner and simulation, the time window over which each of the owner's registered
 * time series has changed. Owners register their series before Start. Start builds one tracker per
 * owner for the default simulation and for each simulation added for it, then restores saved
 * windows. PushTimeSeriesChanges widens windows in the current simulation. GetChanges drains them
 * into a pending set that stays until CommitChangeSet removes it, and Stop saves pending and
 * undrained windows so they survive a restart.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Execution
{
    public class TimeSeriesTrackerManager : ITimeSeriesTrackerManager
    {
        #region Fields

        /// <summary>
        /// Resolved through the simulation manager on first use, not in the constructor; the first
        /// reader is usually BuildTrackerInputs or GetSimulationId.
        /// </summary>
        private readonly Lazy<int> defaultSimulationId;
        /// <summary>
        /// Holds the registrations and the per-owner simulation lists gathered before Start; Start
        /// reads them once to build trackers, and AddToTrackerSimulation reads the registrations
        /// later.
        /// </summary>
        private readonly TimeSeriesTrackerRegistrationManager registrationManager;
        private readonly ITimeSeriesTrackerRepository repository;
        private readonly ISimulationManager simulationManager;
        private readonly ILogger<TimeSeriesTrackerManager> logger;
        private readonly object sync = new object();
        /// <summary>
        /// One tracker per owner and simulation pair; each one accumulates per-series windows until
        /// GetChanges or PersistChanges drains it.
        /// </summary>
        private readonly Dictionary<TrackerKey, TrackerInput> trackers = new Dictionary<TrackerKey, TrackerInput>();
        /// <summary>
        /// Change sets handed out by GetChanges and not yet committed; LoadChanges replaces the
        /// whole map.
        /// </summary>
        private Dictionary<TrackerKey, TimeSeriesTrackerChangeSet> pendingChangeSet = new Dictionary<TrackerKey, TimeSeriesTrackerChangeSet>();

        #endregion Fields

        #region Constructors

        public TimeSeriesTrackerManager(ITimeSeriesTrackerRepository repository,
                                        ISimulationManager simulationManager,
                                        ILogger<TimeSeriesTrackerManager> logger)
        {
            this.repository = repository;
            this.simulationManager = simulationManager;
            this.logger = logger;
            registrationManager = new TimeSeriesTrackerRegistrationManager();
            defaultSimulationId = new Lazy<int>(GetDefaultSimulationId);
        }

        #endregion Constructors

        #region IService Members

        /// <summary>
        /// Trackers must exist before LoadChanges runs, because saved windows are only restored
        /// into trackers already built; saved rows for any other key are dropped.
        /// </summary>
        public void Start()
        {
            BuildTrackerInputs();
            LoadChanges();
        }

        public void Stop()
        {
            PersistChanges();
        }

        #endregion IService Members

        #region ITimeSeriesTrackerManager Members

        /// <summary>
        /// Each owner may be registered once: a second registration for the same owner makes
        /// SingleOrDefault in AddToTrackerSimulation and the dictionary Add in BuildTrackerInputs
        /// throw. Distinct keeps one input per series.
        /// </summary>
        public void RegisterDependencies(Guid ownerId, IEnumerable<TimeSeriesBase> timeSeries, bool includeForecast = false)
        {
            // In Simulation instance mode nothing is registered, so no tracker is ever built for
            // this owner.
            if (InfluxEnvironment.InstanceMode is ApplicationInstanceMode.Simulation)
            {
                logger.LogWarning("Time Series Tracker disabled, should be reactivated!!!");
                return;
            }
            registrationManager.Registrations.Add(new TrackerRegistration(ownerId, timeSeries.Distinct().ToArray(), includeForecast));
        }

        /// <summary>
        /// Only records the simulation id; BuildTrackerInputs turns it into a tracker at Start.
        /// After Start, AddToTrackerSimulation creates the tracker directly.
        /// </summary>
        public void ExtendTrackerForSimulation(Guid ownerId, int simulationId)
        {
            registrationManager.RegisterOwnerSimulation(ownerId, simulationId);
        }

        /// <summary>
        /// Does nothing if the tracker already exists or the owner was never registered; a new
        /// tracker starts with no changes.
        /// </summary>
        public void AddToTrackerSimulation(Guid ownerId, int simulationId)
        {
            TrackerKey trackerKey = new TrackerKey(ownerId, simulationId);
            lock (sync)
            {
                if (trackers.ContainsKey(trackerKey))
                {
                    return;
                }

                TrackerRegistration registration =
                    registrationManager.Registrations.SingleOrDefault(registration => registration.OwnerId == ownerId);
                if (registration == null)
                {
                    return;
                }

                trackers.Add(key: trackerKey,
                             value: new TrackerInput(ownerId,
                                                     simulationId,
                                                     registration.TimeSeries,
                                                     registration.IncludeForecast));
            }
        }

        /// <summary>
        /// Removes the trackers of every owner for this simulation. Pending change sets for those
        /// keys are left in pendingChangeSet, so Stop still persists them.
        /// </summary>
        public void ClearTrackerForSimulation(int simulationId)
        {
            lock (sync)
            {
                // Logique appliquée: 
                // tout ce qui est fait pour une simulation sera jeté à la fin de sa vie.

                List<TrackerKey> trackerKeyForSimulation = [.. trackers.Where(t => t.Key.SimulationId == simulationId).Select(t => t.Key)];
                // The keys were copied to a list first, because removing entries while enumerating
                // the dictionary would throw.
                foreach (TrackerKey trackerKey in trackerKeyForSimulation)
                {
                    trackers.Remove(trackerKey);
                }
            }
        }

        /// <summary>
        /// Drains the tracker's windows and merges them with any uncommitted set for the same key,
        /// then keeps the result as pending. Repeated calls without a commit therefore return a
        /// cumulative set. For example, pending A 10:00–11:00 plus newly drained A 10:30–12:00
        /// gives A 10:00–12:00.
        /// </summary>
        public TimeSeriesTrackerChangeSet GetChanges(Guid ownerId)
        {
            if (InfluxEnvironment.InstanceMode is ApplicationInstanceMode.Simulation)
            {
                logger.LogWarning("Get Changes disabled, should be reactivated!!!");
                return new TimeSeriesTrackerChangeSet(Guid.Empty, defaultSimulationId.Value, []);
            }
            lock (sync)
            {
                // Uses the simulation of the current async query if one is set; otherwise it uses
                // the default simulation.
                int effectiveSimulationId = GetSimulationId();
                TrackerKey trackerKey = new TrackerKey(ownerId, effectiveSimulationId);
                // An unknown key yields an empty set, and nothing is stored as pending.
                if (!trackers.ContainsKey(trackerKey))
                {
                    logger.LogWarning($"Tracker not found for ownerId '{ownerId}', simulationId '{effectiveSimulationId}'.");
                    return new TimeSeriesTrackerChangeSet(ownerId, effectiveSimulationId, []);
                }

                TimeSeriesTrackerChangeSet changes = trackers[trackerKey].GetChanges();
                if (pendingChangeSet.TryGetValue(trackerKey, out TimeSeriesTrackerChangeSet? previousChanges))
                {
                    // Windows for the same series are merged into one span from the earliest start
                    // to the latest end, even when they do not overlap. For example, 08:00–09:00
                    // and 11:00–12:00 become 08:00–12:00.
                    changes = new TimeSeriesTrackerChangeSet(ownerId, effectiveSimulationId, [.. previousChanges.Changes.Concat(changes.Changes).GroupBy(c => c.TimeSeries).Select(g => new TimeSeriesTrackerChange(g.Key, g.Min(c => c.StartTime), g.Max(c => c.EndTime)))]);
                    pendingChangeSet.Remove(trackerKey);
                }

                // The set is stored even when empty. The earlier entry was removed above, so this
                // Add cannot hit a duplicate key.
                pendingChangeSet.Add(key: trackerKey, value: changes);
                return changes;
            }
        }

        /// <summary>
        /// Drops the pending set for the change set's owner and simulation. The tracker windows
        /// were already cleared by GetChanges, so once this runs those changes are gone for good.
        /// Committing a key with nothing pending has no effect.
        /// </summary>
        public void CommitChangeSet(TimeSeriesTrackerChangeSet changeSet)
        {
            if (InfluxEnvironment.InstanceMode is ApplicationInstanceMode.Simulation)
            {
                logger.LogWarning("Commit Change Set disabled, should be reactivated!!!");
                return;
            }
            lock (sync)
            {
                TrackerKey trackerKey = new TrackerKey(changeSet.OwnerId, changeSet.SimulationId);
                pendingChangeSet.Remove(trackerKey);
            }
        }

        /// <summary>
        /// Each change widens every matching series input in every tracker of the current
        /// simulation, across all owners.
        /// </summary>
        public void PushTimeSeriesChanges(IEnumerable<TimeSeriesTrackerComputeChange> changes)
        {
            lock (sync)
            {
                int simulationId = GetSimulationId();

                foreach (TimeSeriesTrackerComputeChange change in changes)
                {
                    // The query is lazy and only runs in the ForEach below, still inside the lock.
                    IEnumerable<TimeSeriesTrackerInput> inputs = trackers.Where(t => t.Key.SimulationId == simulationId)
                                                                          .SelectMany(tracker => tracker.Value.Inputs.Where(input => input.TimeSeries == change.TimeSeries));
                    // Forecast changes only reach inputs whose registration asked for forecast
                    // data; other changes reach all matching inputs.
                    if (change.IsForecast is true)
                    {
                        inputs = inputs.Where(input => input.IncludeForecast is true);
                    }

                    // The existing window is widened, never narrowed. For example, a window of
                    // 10:00–11:00 and a change of 09:30–10:15 give 09:30–11:00.
                    inputs.ForEach(input => input.SetValue(DateTimeExtensions.Min(input.StartTime, change.StartTime), DateTimeExtensions.Max(input.EndTime, change.EndTime)));
                }
            }
        }

        #endregion ITimeSeriesTrackerManager Members

        #region Methods

        /// <summary>
        /// Runs once from Start: each registration gets a tracker for the default simulation plus
        /// one for each simulation added for its owner.
        /// </summary>
        private void BuildTrackerInputs()
        {
            foreach (TrackerRegistration registration in registrationManager.Registrations)
            {
                // Add default simulation
                trackers.Add(key: new TrackerKey(registration.OwnerId, defaultSimulationId.Value),
                             value: new TrackerInput(registration.OwnerId,
                                                     defaultSimulationId.Value,
                                                     registration.TimeSeries,
                                                     registration.IncludeForecast));

                IEnumerable<int> ownerSimulations = registrationManager.GetOwnerSimulations(registration.OwnerId);
                foreach (int simulationId in ownerSimulations)
                {
                    TrackerKey key = new TrackerKey(registration.OwnerId, simulationId);
                    // Skips a simulation id that equals the default one, which already has a
                    // tracker.
                    if (!trackers.ContainsKey(key))
                    {
                        trackers.Add(key: key,
                                     value: new TrackerInput(registration.OwnerId,
                                                             simulationId,
                                                             registration.TimeSeries,
                                                             registration.IncludeForecast));
                    }
                }
            }
        }

        /// <summary>
        /// Saved windows are written back onto tracker inputs rather than into pendingChangeSet, so
        /// the next GetChanges returns them as new changes.
        /// </summary>
        private void LoadChanges()
        {
            pendingChangeSet = new Dictionary<TrackerKey, TimeSeriesTrackerChangeSet>();

            List<(TrackerKey TrackerKey, IGrouping<TrackerKey, TimeSeriesDataTrackerDatabase> Values)> savedChanges =
                [.. repository.GetValues().GroupBy(v => new TrackerKey(v.OwnerId, v.SimulationId))
                              .Select(g => (g.Key, g))];

            if (savedChanges.Count > 0)
            {
                logger.LogWarning($"Loaded {savedChanges.Count} time series pending changes from tracker repository");
            }

            foreach ((TrackerKey trackerKey, IGrouping<TrackerKey, TimeSeriesDataTrackerDatabase> values) in savedChanges)
            {
                if (!trackers.TryGetValue(trackerKey, out TrackerInput? trackerInput))
                {
                    continue;
                }

                foreach (TimeSeriesDataTrackerDatabase value in values)
                {
                    TimeSeriesTrackerInput? input = trackerInput.Inputs.FirstOrDefault(i => i.TimeSeries.Id == value.TimeSeriesId);
                    // SpecifyKind marks the stored times as UTC without shifting them. A row whose
                    // series is not among the tracker's inputs is ignored.
                    input?.SetValue(DateTime.SpecifyKind(value.StartTime, DateTimeKind.Utc), DateTime.SpecifyKind(value.EndTime, DateTimeKind.Utc));
                }
            }
        }

        /// <summary>
        /// Collects both pending sets and undrained tracker windows; draining clears the trackers.
        /// Rows are then merged per owner, simulation and series into one span from the earliest
        /// start to the latest end. For example, pending 08:00–09:00 and undrained 08:30–10:00 for
        /// the same series are saved as 08:00–10:00.
        /// </summary>
        private void PersistChanges()
        {
            List<TimeSeriesDataTrackerDatabase> valuesToSave = [];
            foreach (TimeSeriesTrackerChangeSet changeSet in pendingChangeSet.Values)
            {
                valuesToSave.AddRange(changeSet.Changes.Select(change => new TimeSeriesDataTrackerDatabase { OwnerId = changeSet.OwnerId, SimulationId = changeSet.SimulationId, TimeSeriesId = change.TimeSeries.Id, StartTime = change.StartTime, EndTime = change.EndTime }));
            }

            foreach (TimeSeriesTrackerChangeSet changeSet in trackers.Values.Select(i => i.GetChanges()))
            {
                valuesToSave.AddRange(changeSet.Changes.Select(change => new TimeSeriesDataTrackerDatabase { OwnerId = changeSet.OwnerId, SimulationId = changeSet.SimulationId, TimeSeriesId = change.TimeSeries.Id, StartTime = change.StartTime, EndTime = change.EndTime }));
            }

            List<TimeSeriesDataTrackerDatabase> changesToSave = [.. valuesToSave.GroupBy(i => new { i.OwnerId, i.SimulationId, i.TimeSeriesId }).Select(group => new TimeSeriesDataTrackerDatabase { OwnerId = group.Key.OwnerId, SimulationId = group.Key.SimulationId, TimeSeriesId = group.Key.TimeSeriesId, StartTime = group.Min(i => i.StartTime), EndTime = group.Max(i => i.EndTime) })];

            if (changesToSave.Count > 0)
            {
                logger.LogInformation($"Persists {changesToSave.Count} time series tracker changes");
            }
            // Save is called even when the list is empty.
            repository.Save(changesToSave);
        }

        private int GetDefaultSimulationId() => simulationManager.GetDefault().Id;

        /// <summary>
        /// Resolves the simulation for the current call the same way as GetChanges and
        /// PushTimeSeriesChanges.
        /// </summary>
        private int GetSimulationId() => InfluxAsyncQueryOptions.SimulationId ?? defaultSimulationId.Value;

        #endregion Methods

        #region Nested Types
        private class TimeSeriesTrackerRegistrationManager
        {
            private readonly Dictionary<Guid, List<int>> ownerSimulations = [];

            public List<TrackerRegistration> Registrations { get; } = [];

            /// <summary>
            /// Keeps each simulation id at most once per owner, so repeated extension calls add
            /// nothing.
            /// </summary>
            public void RegisterOwnerSimulation(Guid ownerId, int simulationId)
            {
                if (!ownerSimulations.TryGetValue(ownerId, out List<int>? simulationIds))
                {
                    simulationIds = [];
                    ownerSimulations.Add(ownerId, simulationIds);
                }

                if (!simulationIds.Contains(simulationId))
                {
                    simulationIds.Add(simulationId);
                }
            }

            public IEnumerable<int> GetOwnerSimulations(Guid ownerId)
            {
                if (ownerSimulations.TryGetValue(ownerId, out List<int>? value))
                {
                    return value;
                }

                // An owner with no added simulations gets only its default-simulation tracker.
                return [];
            }
        }

        // Permet d'avoir distingué pour un itemId donné les correspondance en fonction d'un simulationId
        private class TrackerInput
        {
            #region Fields

            private readonly Guid ownerId;

            private readonly int simulationId;

            private readonly List<TimeSeriesTrackerInput> inputs;

            #endregion Fields

            /// <summary>
            /// Every series input of this tracker shares the same forecast flag.
            /// </summary>
            public TrackerInput(Guid ownerId, int simulationId, IEnumerable<TimeSeriesBase> timeSeries, bool includeForecastData)
            {
                this.ownerId = ownerId;
                this.simulationId = simulationId;
                inputs = [.. timeSeries.Select(ts => new TimeSeriesTrackerInput(ts, includeForecastData))];
            }

            #region Properties

            /// <summary>
            /// Returns the live list, so PushTimeSeriesChanges and LoadChanges change its inputs in
            /// place.
            /// </summary>
            public List<TimeSeriesTrackerInput> Inputs => inputs;

            #endregion Properties

            #region Methods

            /// <summary>
            /// Only inputs with changes are reported, and then every input is cleared, so a second
            /// call returns an empty set.
            /// </summary>
            public TimeSeriesTrackerChangeSet GetChanges()
            {
                List<TimeSeriesTrackerChange> changes = [.. inputs.Where(i => i.HasChanges).Select(i => new TimeSeriesTrackerChange(i.TimeSeries, i.StartTime, i.EndTime))];
                inputs.ForEach(i => i.ClearChanges());
                return new TimeSeriesTrackerChangeSet(ownerId, simulationId, changes);
            }

            #endregion Methods
        }
        #endregion Nested Types
    }
}
