/*
 * Builds data-coherence validation queries for gates from the time-series changes reported in a
 * tracker change set. For each dependency touched by at least one change, a position query set and
 * a percent-position query set are built independently. Each set pairs the gate's position series
 * with its limit-switch series, using threshold predicates derived from the gate geometry and a
 * position tolerance. A set is skipped (null) when its series or switches are absent, so a
 * dependency yields zero, one or two aggregated queries.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using System;
using System.Collections.Generic;
using System.Linq;
using static FendaVia.Influx.Entities.Models.GateDataCoherenceModelDependency;

namespace FendaVia.Influx.Entities.Models
{
    internal static partial class GateDataCoherenceModelQuery
    {
        /// <summary>
        /// Value a limit-switch trigger series must equal for the opened-only and closed-only
        /// position queries to apply.
        /// </summary>
        internal const int ActiveValue = 1;

        /// <summary>
        /// Generates the aggregated queries that are supposed to invalidate the data coherence of every registered gate with the <see cref="TimeSeriesTrackerChangeSet"/>.
        /// </summary>
        /// <param name="changeSet">The changeset containing the time series that have been notified by the tracker as being changed.</param>
        /// <param name="dataCoherenceValidationDependencies">The dependencies to invalidate the data coherence of.</param>
        internal static IEnumerable<AggregatedGateDataCoherenceValidationQuery> AssignValidationQueriesFromTrackerChanges(
            TimeSeriesTrackerChangeSet changeSet,
            List<GateDataCoherenceValidationDependency> dataCoherenceValidationDependencies
        )
        {
            // Results from all dependencies are concatenated in dependency order; a change that
            // touches several dependencies contributes to each of them.
            var toReturn = new List<AggregatedGateDataCoherenceValidationQuery>();
            foreach (var dependency in dataCoherenceValidationDependencies)
            {
                var relatedChanges = changeSet.Changes.Where(change => dependency.DependencySeries.Contains(change.TimeSeries));
                // Skipping untouched dependencies matters because the builders call Min and Max on
                // the changes, which throw InvalidOperationException on an empty sequence.
                if (relatedChanges.Any())
                {
                    toReturn.AddRange(ToAggregatedGateDataCoherenceValidationQuery(dependency, relatedChanges.ToList()));
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Generate an validation query to invalidate the data coherence of a gate position from its limit switches
        /// </summary>
        internal static AggregatedGateDataCoherenceValidationQuery GetPositionAggregatedGateDataCoherenceValidationQuery(
            GateDataCoherenceValidationDependency dependency,
            IReadOnlyList<TimeSeriesTrackerChange> changes
        )
        {
            // Collects zero to three queries, depending on which limit-switch series the gate has.
            var optionalQueries = new List<GateDataCoherenceValidationQuery>();

            var gate = dependency.Gate;
            if (gate.GatePositionTimeSeries is null)
            {
                return null;
            }

            // For example, with OrificeHeight 2.0, LowInvert 0.0 and tolerance 0.05 on an
            // upward-opening gate, the opened condition is x < 1.95 and the closed condition is x
            // > 0.05.
            var positionTolerance = gate.GetAttachedProperty<GateDataCoherenceInvalidationSettings>().PositionTolerance;
            Func<double, bool> openedCondition;
            Func<double, bool> closedCondition;
            // The two thresholds swap roles between directions. Any other direction value yields
            // no position queries at all.
            switch (gate.OpeningDirection)
            {
                case OpeningDirectionEnum.Upwards:
                    openedCondition = InferiorCondition(gate.OrificeHeight - positionTolerance);
                    closedCondition = SuperiorCondition(gate.LowInvert + positionTolerance);
                    break;

                case OpeningDirectionEnum.Downwards:
                    openedCondition = SuperiorCondition(gate.LowInvert + positionTolerance);
                    closedCondition = InferiorCondition(gate.OrificeHeight - positionTolerance);
                    break;

                default:
                    return null;
            }

            // All queries share one window, from the earliest change start to the latest change
            // end over every change passed in. Unlike the percent builder, this window is not
            // narrowed to the gate's own series.
            var minStartTime = changes.Min(c => c.StartTime);
            var maxEndTime = changes.Max(c => c.EndTime);
            // Opened-switch query: it pairs the switch being at ActiveValue with the position
            // below the opened threshold.
            if (gate.OpenedLimitSwitchTimeSeries is not null && gate.GatePositionTimeSeries is not null)
            {
                TriggerSerie[] openedlimitSwitchTrigger = [
                    new TriggerSerie()
                    {
                        Serie = gate.OpenedLimitSwitchTimeSeries,
                        NumericCondition = EqualCondition(ActiveValue)
                    }
                ];

                optionalQueries.Add(new GateDataCoherenceValidationQuery()
                {
                    SerieToValidate = gate.GatePositionTimeSeries,
                    Triggers = openedlimitSwitchTrigger,
                    NumericConditions = [openedCondition],
                    StartTime = minStartTime,
                    EndTime = maxEndTime,
                    Name = "OpenLimitSwitchQuery"
                });
            }

            // Closed-switch query: it pairs the switch being at ActiveValue with the position
            // above the closed threshold.
            if (gate.ClosedLimitSwitchTimeSeries is not null && gate.GatePositionTimeSeries is not null)
            {
                TriggerSerie[] closedlimitSwitchTrigger = [
                    new TriggerSerie()
                    {
                        Serie = gate.ClosedLimitSwitchTimeSeries,
                        NumericCondition = EqualCondition(ActiveValue)
                    }
                ];

                optionalQueries.Add(new GateDataCoherenceValidationQuery()
                {
                    SerieToValidate = gate.GatePositionTimeSeries,
                    Triggers = closedlimitSwitchTrigger,
                    NumericConditions = [closedCondition],
                    StartTime = minStartTime,
                    EndTime = maxEndTime,
                    Name = "ClosedLimitSwitchQuery"
                });
            }

            // Only built when both switches exist. It triggers when both read 0, and both of its
            // conditions are inclusive bounds near LowInvert and OrificeHeight, regardless of
            // opening direction.
            if (gate.ClosedLimitSwitchTimeSeries is not null && gate.GatePositionTimeSeries is not null && gate.OpenedLimitSwitchTimeSeries is not null)
            {
                TriggerSerie[] closedAndOpenedlimitSwitchTrigger = [
                    new TriggerSerie()
                    {
                        Serie = gate.OpenedLimitSwitchTimeSeries,
                        NumericCondition = EqualCondition(0)
                    },
                    new TriggerSerie()
                    {
                        Serie = gate.ClosedLimitSwitchTimeSeries,
                        NumericCondition = EqualCondition(0)
                    }
                ];

                // With the sample numbers above, these are x <= 0.05 and x >= 1.95.
                Func<double, bool>[] conditions = [
                    InferiorOrEqualCondition(gate.LowInvert + positionTolerance),
                    SuperiorOrEqualCondition(gate.OrificeHeight - positionTolerance)
                ];

                optionalQueries.Add(new GateDataCoherenceValidationQuery()
                {
                    SerieToValidate = gate.GatePositionTimeSeries,
                    Triggers = closedAndOpenedlimitSwitchTrigger,
                    NumericConditions = conditions,
                    StartTime = minStartTime,
                    EndTime = maxEndTime,
                    Name = "ClosedAndOpenedLimitSwitchQuery"
                });
            }

            // Reached when the position series exists but neither limit-switch series does.
            if (!optionalQueries.Any())
            {
                return null;
            }

            return new AggregatedGateDataCoherenceValidationQuery()
            {
                Queries = optionalQueries.ToArray(),
                InternalSerie = gate.GatePositionTimeSeries,
                StartTime = optionalQueries.Min(query => query.StartTime),
                EndTime = optionalQueries.Max(query => query.EndTime),
            };
        }

        /// <summary>
        /// Generate an validation aggregated query to invalidate the data coherence of a gate percent/ratio position from its limit switches series
        /// </summary>
        internal static AggregatedGateDataCoherenceValidationQuery GetPercentAggregatedGateDataCoherenceValidationQuery(
            GateDataCoherenceValidationDependency dependency,
            IReadOnlyList<TimeSeriesTrackerChange> changes
        )
        {
            var gate = dependency.Gate;
            // The optional percent series takes precedence; the computed one is used only when the
            // optional one is null.
            ScalarTimeSeries internalSerie = gate.OptionalGatePercentPositionTimeSeries ?? gate.ComputedGatePercentPositionTimeSeries;
            bool isOpenedSerieEmpty = gate.OpenedLimitSwitchTimeSeries is null;
            bool isClosedSerieEmpty = gate.ClosedLimitSwitchTimeSeries is null;
            List<ScalarTimeSeries> triggerSeries = [];
            var positionTolerance = gate.GetAttachedProperty<GateDataCoherenceInvalidationSettings>().PositionTolerance;

            if (!isOpenedSerieEmpty) triggerSeries.Add(gate.OpenedLimitSwitchTimeSeries);
            if (!isClosedSerieEmpty) triggerSeries.Add(gate.ClosedLimitSwitchTimeSeries);

            // Without an internal series or at least one switch, nothing can be checked, so no
            // aggregated query is produced.
            if (internalSerie is null || !triggerSeries.Any()) return null;

            // Deferred LINQ query that is re-evaluated by each of Any, Min and Max below.
            var relevantChanges = changes.Where(c => c.TimeSeries == internalSerie || triggerSeries.Contains(c.TimeSeries));

            // The window defaults to all changes and is narrowed to changes on the internal or
            // switch series when any exist. The list must be non-empty or Min throws.
            var minStartTime = changes.Min(c => c.StartTime);
            var maxEndTime = changes.Max(c => c.EndTime);
            if (relevantChanges.Any())
            {
                minStartTime = relevantChanges.Min(d => d.StartTime);
                maxEndTime = relevantChanges.Max(d => d.EndTime);
            }

            var optionalQueries = new List<GateDataCoherenceValidationQuery>();
            // Opened-switch query on the 0..1 scale. For example, with tolerance 0.02 it triggers
            // when the opened switch equals 1 and checks x <= 0.98.
            if (!isOpenedSerieEmpty)
            {
                optionalQueries.Add(new GateDataCoherenceValidationQuery()
                {
                    StartTime = minStartTime,
                    EndTime = maxEndTime,
                    SerieToValidate = internalSerie,
                    NumericConditions = [InferiorOrEqualCondition(1 - positionTolerance)],
                    Triggers = [
                        new TriggerSerie
                        {
                            Serie = gate.OpenedLimitSwitchTimeSeries,
                            NumericCondition = EqualCondition(1)
                        }
                    ]
                });
            }

            // Closed-switch query. With tolerance 0.02 it triggers when the closed switch equals 1
            // and checks x >= 0.02.
            if (!isClosedSerieEmpty)
            {
                optionalQueries.Add(new GateDataCoherenceValidationQuery()
                {
                    StartTime = minStartTime,
                    EndTime = maxEndTime,
                    SerieToValidate = internalSerie,
                    NumericConditions = [SuperiorOrEqualCondition(0 + positionTolerance)],
                    Triggers = [
                        new TriggerSerie
                        {
                            Serie = gate.ClosedLimitSwitchTimeSeries,
                            NumericCondition = EqualCondition(1)
                        }
                    ]
                });
            }

            // At least one query is always present here, because the guard above requires a
            // trigger series.
            return new AggregatedGateDataCoherenceValidationQuery()
            {
                Queries = optionalQueries.ToArray(),
                InternalSerie = internalSerie,
                StartTime = minStartTime,
                EndTime = maxEndTime,
            };
        }

        internal static IEnumerable<AggregatedGateDataCoherenceValidationQuery> ToAggregatedGateDataCoherenceValidationQuery(
            GateDataCoherenceValidationDependency dependency,
            IReadOnlyList<TimeSeriesTrackerChange> changes
        )
        {
            // The position and percent builders run independently on the same changes; either,
            // both or neither may return null.
            var positionQuery = GetPositionAggregatedGateDataCoherenceValidationQuery(dependency, changes);
            var percentPositionQuery = GetPercentAggregatedGateDataCoherenceValidationQuery(dependency, changes);
            var toReturn = new List<AggregatedGateDataCoherenceValidationQuery>();
            if (positionQuery is not null)
            {
                toReturn.Add(positionQuery);
            }
            if (percentPositionQuery is not null)
            {
                toReturn.Add(percentPositionQuery);
            }
            return toReturn;
        }

        /// <summary>
        /// Both comparisons hold only when x equals value exactly, so a NaN sample never matches.
        /// </summary>
        private static Func<double, bool> EqualCondition(double value)
        {
            return x => (x <= value) && (x >= value);
        }

        /// <summary>
        /// Strict greater-than, so a value exactly at the threshold does not match.
        /// </summary>
        private static Func<double, bool> SuperiorCondition(double value)
        {
            return x => x > value;
        }

        private static Func<double, bool> SuperiorOrEqualCondition(double value)
        {
            return x => x >= value;
        }

        /// <summary>
        /// Strict less-than, so a value exactly at the threshold does not match.
        /// </summary>
        private static Func<double, bool> InferiorCondition(double value)
        {
            return x => x < value;
        }

        private static Func<double, bool> InferiorOrEqualCondition(double value)
        {
            return x => x <= value;
        }
    }
}
