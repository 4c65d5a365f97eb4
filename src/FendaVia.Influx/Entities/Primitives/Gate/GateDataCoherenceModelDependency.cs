/*
 * Builds, for each gate in an entity store, the groups of scalar time series that a data-coherence
 * check between the gate's position readings and its limit switches depends on. Gates whose
 * attached invalidation settings disable validation are skipped, and a gate qualifies for a check
 * only if it has at least one limit-switch series. A qualifying gate can yield a position
 * dependency and at most one percent-position dependency. Each dependency record gathers its
 * non-null series into a list on the first read of DependencySeries and caches it in the
 * base-class field.
 */
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities.Models;

internal static class GateDataCoherenceModelDependency
{
  internal static IEnumerable<GateDataCoherenceValidationDependency> GetGateDataCoherenceModelDependencies(IEntityStore entityStore)
  {
    var dependencies = new List<GateDataCoherenceValidationDependency>();
    // The null-forgiving operator assumes every gate carries these settings; the filter runs
    // lazily, during the foreach below.
    var usableValidationGates = entityStore.GetEntities<Gate>()
      .Where(gate => gate.GetAttachedProperty<GateDataCoherenceInvalidationSettings>()!.DisableValidation == false);

    foreach (var gate in usableValidationGates)
    {
      if (IsGateEligibleToPositionInvalidation(gate))
      {
        dependencies.Add(new GatePositionDataCoherenceValidationDependency
        {
          Gate = gate, GatePositionTimeSeries = gate.GatePositionTimeSeries,
          ClosedLimitSwitchTimeSeries = gate.ClosedLimitSwitchTimeSeries,
          OpenedLimitSwitchTimeSeries = gate.OpenedLimitSwitchTimeSeries
        });
      }

      // The else-if makes the optional percent series win. For example, a gate with both percent
      // series and a closed switch gets one percent dependency built from the optional series.
      if (IsGateEligibleToOptionalPercentageInvalidation(gate))
      {
        dependencies.Add(new GatePercentPositionDataCoherenceValidationDependency
        {
          Gate = gate, GatePercentPositionTimeSeries = gate.OptionalGatePercentPositionTimeSeries,
          ClosedLimitSwitchTimeSeries = gate.ClosedLimitSwitchTimeSeries,
          OpenedLimitSwitchTimeSeries = gate.OpenedLimitSwitchTimeSeries
        });
      }
      else if (IsGateEligibleToComputedPercentageInvalidation(gate))
      {
        dependencies.Add(new GatePercentPositionDataCoherenceValidationDependency
        {
          Gate = gate, GatePercentPositionTimeSeries = gate.ComputedGatePercentPositionTimeSeries,
          ClosedLimitSwitchTimeSeries = gate.ClosedLimitSwitchTimeSeries,
          OpenedLimitSwitchTimeSeries = gate.OpenedLimitSwitchTimeSeries
        });
      }
    }

    // Entries follow the store's gate order, with a gate's position entry before its percent
    // entry.
    return dependencies;
  }

  private static bool IsGateEligibleToPositionInvalidation(Gate gate)
  {
    return gate.GatePositionTimeSeries is not null && HasGateALimitSwitchSerie(gate);
  }

  private static bool IsGateEligibleToOptionalPercentageInvalidation(Gate gate)
  {
    return gate.OptionalGatePercentPositionTimeSeries is not null && HasGateALimitSwitchSerie(gate);
  }

  private static bool IsGateEligibleToComputedPercentageInvalidation(Gate gate)
  {
    return gate.ComputedGatePercentPositionTimeSeries is not null && HasGateALimitSwitchSerie(gate);
  }

  /// <summary>
  /// Either switch is enough, so a gate with only an opened switch still qualifies.
  /// </summary>
  private static bool HasGateALimitSwitchSerie(Gate gate)
  {
    return gate.ClosedLimitSwitchTimeSeries is not null || gate.OpenedLimitSwitchTimeSeries is not null;
  }

  internal abstract record GateDataCoherenceValidationDependency
  {
    /// <summary>
    /// Shared cache for the subclasses; it stays null until DependencySeries is first read.
    /// </summary>
    protected List<ScalarTimeSeries> dependencies;

    internal Gate Gate { get; init; }

    internal abstract IEnumerable<ScalarTimeSeries> DependencySeries { get; }
  }

  internal sealed record GatePositionDataCoherenceValidationDependency :
    GateDataCoherenceValidationDependency
  {
    internal ScalarTimeSeries OpenedLimitSwitchTimeSeries { get; init; }
    internal ScalarTimeSeries ClosedLimitSwitchTimeSeries { get; init; }
    internal ScalarTimeSeries GatePositionTimeSeries { get; init; }

    internal override IEnumerable<ScalarTimeSeries> DependencySeries
    {
      get { return InitDependencies(); }
    }

    /// <summary>
    /// Builds the list once and returns the cached one on later reads. The order is opened, closed,
    /// then position, and nulls are skipped. For example, a gate with only a closed switch yields
    /// [closed, position].
    /// </summary>
    private IEnumerable<ScalarTimeSeries> InitDependencies()
    {
      if (dependencies == null)
      {
        dependencies = new List<ScalarTimeSeries>();
        if (OpenedLimitSwitchTimeSeries is not null)
        {
          dependencies.Add(OpenedLimitSwitchTimeSeries);
        }

        if (ClosedLimitSwitchTimeSeries is not null)
        {
          dependencies.Add(ClosedLimitSwitchTimeSeries);
        }

        if (GatePositionTimeSeries is not null)
        {
          dependencies.Add(GatePositionTimeSeries);
        }
      }

      return dependencies;
    }
  }

  internal sealed record GatePercentPositionDataCoherenceValidationDependency : GateDataCoherenceValidationDependency
  {
    internal ScalarTimeSeries OpenedLimitSwitchTimeSeries { get; init; }
    internal ScalarTimeSeries ClosedLimitSwitchTimeSeries { get; init; }
    internal ScalarTimeSeries GatePercentPositionTimeSeries { get; init; }

    internal override IEnumerable<ScalarTimeSeries> DependencySeries
    {
      get { return InitDependencies(); }
    }

    /// <summary>
    /// Same as the position variant, with the percent series last.
    /// </summary>
    private IEnumerable<ScalarTimeSeries> InitDependencies()
    {
      if (dependencies == null)
      {
        dependencies = new List<ScalarTimeSeries>();
        if (OpenedLimitSwitchTimeSeries is not null)
        {
          dependencies.Add(OpenedLimitSwitchTimeSeries);
        }

        if (ClosedLimitSwitchTimeSeries is not null)
        {
          dependencies.Add(ClosedLimitSwitchTimeSeries);
        }

        if (GatePercentPositionTimeSeries is not null)
        {
          dependencies.Add(GatePercentPositionTimeSeries);
        }
      }

      return dependencies;
    }
  }
}
