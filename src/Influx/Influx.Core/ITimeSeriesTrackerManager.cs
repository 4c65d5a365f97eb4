/*
 * Declares a service that tracks time series changes per owner id. An owner registers the series
 * it depends on, computed changes are pushed in, and the owner reads its change set and commits it
 * back. Further calls extend, add to or clear tracking for a simulation id.
 */
using System;
using System.Collections.Generic;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Execution
{
    public interface ITimeSeriesTrackerManager : IService
    {
        void RegisterDependencies(Guid ownerId, IEnumerable<TimeSeriesBase> timeSeries,
                                  bool includeForecast = false);

        void ExtendTrackerForSimulation(Guid ownerId, int simulationId);

        void AddToTrackerSimulation(Guid ownerId, int simulationId);

        void ClearTrackerForSimulation(int simulationId);

        void PushTimeSeriesChanges(IEnumerable<TimeSeriesTrackerComputeChange> changes);

        TimeSeriesTrackerChangeSet GetChanges(Guid ownerId);

        void CommitChangeSet(TimeSeriesTrackerChangeSet changeSet);
    }
}
