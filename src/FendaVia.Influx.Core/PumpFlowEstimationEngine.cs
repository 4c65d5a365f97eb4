/*
 * Estimates pump outflow from pump on/off state samples and a volume fluctuation input.
 * ComputePumpingCycles turns one pump's samples into stop–start–stop cycles,
 * ComputeSinglePumpingCycles keeps the cycles that no other pump's run disturbs, and
 * ComputeCyclesOuflow derives an outflow for each cycle from the volume gained while filling.
 * ComputeHourlyFlowProfile instead cuts all cycles into chronicles at every start and stop, gives
 * each chronicle a volume, and averages volume over time for each hour. Cycle objects are shared
 * and changed in place: InitialPumpStop may be moved forward and Outflow is set on the cycle
 * itself.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace FendaVia.Influx.Entities.Models
{
  /// <summary>
  /// Represents a pumping cycle simplified view.
  /// </summary>
  internal class PumpingCycle
  {
    /// <summary>
    /// A cycle opens on a stop sample; PumpStart and FinalPumpStop stay null until
    /// ComputePumpingCycles sees the matching start and stop samples.
    /// </summary>
    public PumpingCycle(Pump pump, DateTime time)
    {
      Pump = pump;
      InitialPumpStop = time;
    }

    public Pump Pump { get; set; }

    /// <summary>
    /// Start of the filling period; ComputeSinglePumpingCycles may move it forward to the moment
    /// another pump stopped.
    /// </summary>
    public DateTime InitialPumpStop { get; set; }

    public DateTime? PumpStart { get; set; }

    public DateTime? FinalPumpStop { get; set; }

    /// <summary>
    /// Stays null unless ComputeCyclesOuflow finds a positive outflow for the cycle.
    /// </summary>
    public double? Outflow { get; set; }
  }

  internal static class PumpFlowEstimationEngine
  {
    /// <summary>
    /// Receives the verbose traces for registered cycles and for the count of rejected cycles.
    /// </summary>
    private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

    /// <summary>
    /// Computes pumping cycles from pump state samples.
    /// </summary>
    public static PumpingCycle[] ComputePumpingCycles(
      Pump pump,
      DataSample<double>[] samples,
      TimeSpan minFillingTime,
      TimeSpan maxEmptyTime,
      IInfluxTaskExecutionContext context)
    {
      List<PumpingCycle> cycles = new List<PumpingCycle>();
      PumpingCycle cycle = null;

      // Value 0 means stopped and 1 means running; any other value is ignored. Start samples seen
      // before the first stop are dropped, and a cycle still open after the last sample is never
      // returned.
      foreach (DataSample<double> item in samples)
      {
        context.CancellationToken.ThrowIfCancellationRequested();

        // The pump is stopped
        if (item.Value == 0)
        {
          // Repeated stop samples before a start leave InitialPumpStop at the first of them.
          if (cycle == null)
          {
            cycle = new PumpingCycle(pump, item.Time);
          }
          else if (cycle.PumpStart.HasValue)
          {
            cycle.FinalPumpStop = item.Time;
            TraceSource.TraceVerbose(EntitiesResources.RegisteringPumpingCycle, pump.Name, cycle.InitialPumpStop, cycle.PumpStart, cycle.FinalPumpStop);
            cycles.Add(cycle);
            // The closing stop also opens the next cycle. For example, 0 at 10:00, 1 at 10:20 and
            // 0 at 10:25 give the cycle 10:00/10:20/10:25, and a new cycle opens at 10:25.
            cycle = new PumpingCycle(pump, item.Time);
          }
        }
        // The pump start is registered
        else if (item.Value == 1)
        {
          if (cycle != null)
          {
            // Only the first start after a stop counts; later running samples do not move
            // PumpStart.
            if (!cycle.PumpStart.HasValue)
            {
              cycle.PumpStart = item.Time;
            }
          }
        }
      }

      return cycles.ToArray();
    }

    /// <summary>
    /// From pumping system cycles, compute the ones where only one pump is running.
    /// </summary>
    /// <param name="cycles">The pumping system cycles.</param>
    /// <param name="minFillingTime">The minimum filling time.</param>
    /// <param name="maxEmptyTime">The maximum empty time.</param>
    /// <param name="context">The influx task execution context.</param>
    /// <returns>The computed single pump cycles.</returns>
    public static PumpingCycle[] ComputeSinglePumpingCycles(
      PumpingCycle[] cycles,
      TimeSpan minFillingTime,
      TimeSpan maxEmptyTime,
      IInfluxTaskExecutionContext context)
    {
      List<PumpingCycle> singleCycles = new List<PumpingCycle>();

      foreach (PumpingCycle cycle in cycles.OrderBy(e => e.PumpStart))
      {
        context.CancellationToken.ThrowIfCancellationRequested();

        // If there is no overlapping cycle the cycle is added
        if (!cycles.Where(e => !ReferenceEquals(e.Pump, cycle.Pump) && e.FinalPumpStop >= cycle.InitialPumpStop && e.PumpStart <= cycle.FinalPumpStop).Any())
        {
          singleCycles.Add(cycle);
        }
        else
        {
          // Among other pumps' finished cycles that start before this cycle ends, picks the one
          // that stops latest.
          PumpingCycle last = cycles.Where(e => !object.ReferenceEquals(e.Pump, cycle.Pump) && e.FinalPumpStop != null).OrderBy(e => e.FinalPumpStop).LastOrDefault(e => e.PumpStart < cycle.FinalPumpStop);

          if (last != null)
          {
            // If the last pump stop is just before the pump start, the overlapping is removed
            if (last.FinalPumpStop <= cycle.PumpStart)
            {
              // The other pump stopped before this pump started, so the filling period is taken to
              // begin at that stop. This changes the shared cycle object.
              if (cycle.InitialPumpStop < last.FinalPumpStop)
              {
                cycle.InitialPumpStop = last.FinalPumpStop.Value;
              }

              singleCycles.Add(cycle);
            }

            // If the duration of the filling of a pump is too short, the previous cycle is removed
            if ((cycle.PumpStart - cycle.InitialPumpStop) < minFillingTime)
            {
              if (singleCycles.Contains(last))
              {
                singleCycles.Remove(last);
              }
            }
          }
        }
      }

      // Final filter: drops cycles that run longer than maxEmptyTime or fill for less than
      // minFillingTime; res is the number dropped.
      var res = singleCycles.RemoveAll(e => ((e.FinalPumpStop - e.PumpStart) > maxEmptyTime)
                                            || ((e.PumpStart - e.InitialPumpStop) < minFillingTime));

      TraceSource.TraceVerbose(EntitiesResources.InvalidPumpingCycles, res);

      return singleCycles.ToArray();
    }

    public static void ComputeCyclesOuflow(
      PumpingCycle[] cycles,
      TimeSpan pumpStoppingDelay,
      PumpingFlowEstimationModel model)
    {
      foreach (PumpingCycle cycle in cycles.OrderBy(e => e.PumpStart).ToArray())
      {
        if (cycle.PumpStart != null)
        {
          if (cycle.FinalPumpStop != null)
          {
            // Volume reading taken at the start of the filling period; only a positive value
            // yields an outflow.
            double? delta = model.VolumeFluctuationInput.GetVolume(cycle.InitialPumpStop);

            if (delta.HasValue && delta > 0)
            {
              // The filling period starts only after pumpStoppingDelay has passed from the stop.
              double timeBeforPumpStart = (cycle.PumpStart.Value - cycle.InitialPumpStop.Add(pumpStoppingDelay)).TotalSeconds;
              double TimeAfterPumpStart = (cycle.FinalPumpStop.Value - cycle.PumpStart.Value).TotalSeconds;

              if (timeBeforPumpStart > 0 && TimeAfterPumpStart > 0)
              {
                // Equivalent to delta / fillSeconds + delta / runSeconds. With delta 60, 600 s of
                // filling and 300 s of running: 60 × 1.5 / 300 = 0.3.
                double outflow = delta.Value * (1 + (TimeAfterPumpStart / timeBeforPumpStart)) / TimeAfterPumpStart;

                if (outflow > 0)
                {
                  cycle.Outflow = outflow;
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Computes a set of pumping cycles hourly flow profile for a specified period of time.
    /// </summary>
    /// <param name="startTime">The period start time.</param>
    /// <param name="endTime">The period end time.</param>
    /// <param name="cycles">The pumping cycles.</param>
    /// <param name="context">The influx task execution context.</param>
    /// <param name="model">The flow estimation model.</param>
    /// <returns>The computed flow profile.</returns>
    public static DataSample<double>[] ComputeHourlyFlowProfile(
      DateTime startTime,
      DateTime endTime,
      PumpingCycle[] cycles,
      IInfluxTaskExecutionContext context,
      PumpingFlowEstimationModel model)
    {
      var step = TimeSpan.FromHours(1);
      // Chronicles are built once and shared by every hourly window.
      PumpingChronicle[] chronicles = GetPumpingChronicles(context, cycles, model);
      // Hours are stepped from the rounded start; the loop includes an hour that begins exactly at
      // endTime.
      DateTime time = startTime.RoundDate(step);
      List<DataSample<double>> flows = new List<DataSample<double>>();

      while (time <= endTime)
      {
        context.CancellationToken.ThrowIfCancellationRequested();

        context.Progress.ReportOperation(StringHelper.FormatInvariantCulture(EntitiesResources.ComputingHour, time));

        var next = time.Add(step);

        DataSample<double> flow = ComputeFlow(context, model, chronicles, time, next);
        // Hours without a bracketing pair of filling chronicles or with a non-finite flow give
        // null and are left out of the profile.
        if (flow != null)
        {
          flows.Add(flow);
        }

        time = next;
      }

      return flows.ToArray();
    }

    internal static PumpingChronicle[] GetPumpingChronicles(IInfluxTaskExecutionContext context, PumpingCycle[] cycles, PumpingFlowEstimationModel model)
    {
      List<PumpingChronicle> chronicles = new List<PumpingChronicle>();

      // Deferred query over finished cycles; it is evaluated again at each use below.
      IEnumerable<PumpingCycle> cyclesList = cycles.Where(c => c.PumpStart != null).Where(c => c.FinalPumpStop != null);

      List<DateTime> dates = new List<DateTime>();
      // First() throws when cycles is empty. The earliest InitialPumpStop is taken from every
      // cycle, finished or not.
      dates.Add(cycles.OrderBy(c => c.InitialPumpStop).First().InitialPumpStop);

      foreach (var cycle in cyclesList.OrderBy(e => e.PumpStart))
      {
        if (!dates.Contains(cycle.PumpStart.Value))
        {
          dates.Add(cycle.PumpStart.Value);
        }

        if (!dates.Contains(cycle.FinalPumpStop.Value))
        {
          dates.Add(cycle.FinalPumpStop.Value);
        }
      }

      // Each sorted boundary starts a chronicle and ends the one before. For a cycle
      // 10:00/10:30/10:40 this gives 10:00–10:30 with no pumps, 10:30–10:40 with that pump, and an
      // open chronicle from 10:40.
      foreach (DateTime date in dates.OrderBy(d => d))
      {
        var last = chronicles.LastOrDefault();

        if (last != null)
        {
          last.EndTime = date;
        }

        chronicles.Add(new PumpingChronicle(date));
      }

      foreach (PumpingChronicle chronicle in chronicles)
      {
        // Because every start and stop is a boundary, a cycle either covers a chronicle completely
        // or not at all; a chronicle with no pumps is a filling chronicle.
        cyclesList.Where(c => c.PumpStart <= chronicle.StartTime).Where(c => c.FinalPumpStop >= chronicle.EndTime).ForEach(c => chronicle.Pumps.Add(c.Pump));
      }

      // The last chronicle never receives an EndTime and is removed here.
      chronicles.RemoveItems(chronicles.Where(c => c.EndTime == DateTime.MinValue));

      GetChroniclesOutgoingVolumes(chronicles, model);

      // A volume is null only when the volume input gave no reading for the single-pump estimate.
      return chronicles.Where(c => c.Volume != null).ToArray();
    }

    internal static void GetChroniclesOutgoingVolumes(List<PumpingChronicle> chronicles, PumpingFlowEstimationModel model)
    {
      PumpingChronicle lastChronicle = null;
      int index = 1;

      foreach (PumpingChronicle chronicle in chronicles)
      {
        PumpingChronicle nextChronicle = null;

        if (index < chronicles.Count)
        {
          // index stays one ahead of the current chronicle, so nextChronicle is the following
          // chronicle and is null for the last one.
          nextChronicle = chronicles[index++];
        }

        switch (chronicle.Pumps.Count)
        {
          case 0:
            chronicle.Volume = 0;
            break;

          case 1:
            // A single pump run bracketed by two long filling chronicles is measured from the
            // volume gained while filling; the thresholds here are strict.
            if (lastChronicle != null && lastChronicle.IsAFillingChronicle && lastChronicle.Duration > model.MinimumFillingDuration
                && chronicle.Duration < model.MaximumEmptyDuration
                && nextChronicle != null && nextChronicle.IsAFillingChronicle && nextChronicle.Duration > model.MinimumFillingDuration)
            {
              // Same relation as the cycle outflow multiplied by run time: 60 gained over 600 s of
              // filling and a 300 s run give 60 × (1 + 300/600) = 90.
              chronicle.Volume = model.VolumeFluctuationInput.GetVolume(lastChronicle.StartTime) * (1 + chronicle.Duration.TotalSeconds / lastChronicle.Duration.TotalSeconds);
            }
            else
            {
              chronicle.Volume = GetMultiPumpChronicleVolume(chronicle, model);
            }

            break;

          default:
            chronicle.Volume = GetMultiPumpChronicleVolume(chronicle, model);
            break;
        }

        lastChronicle = chronicle;
      }
    }

    internal static double GetMultiPumpChronicleVolume(PumpingChronicle chronicle, PumpingFlowEstimationModel model)
    {
      var estimatedFlows = new List<double>();

      chronicle.Pumps.ForEach(p =>
      {
        // Pumps without this attached series or without a valid sample at the chronicle start are
        // left out of the sum.
        ScalarTimeSeries estimatedFlow = p.GetAttachedScalarTimeSeries("Estimated Flow");

        if (estimatedFlow != null)
        {
          DataSample<double> sample= estimatedFlow.GetValidDataSample(chronicle.StartTime);

          if (sample != null)
          {
            estimatedFlows.Add(sample.Value);
          }
        }
      });

      // A new coefficient has Value 1, which zero or one pump keeps; several pumps take the
      // coefficient from the model.
      var model2 = new LoadLossCoefficient();

      if (chronicle.Pumps.Count == 1)
      {
        model2.Value = 1;
      }
      else if (chronicle.Pumps.Count > 1)
      {
        model2 = model.GetLoadLossCoefficient(chronicle.Pumps);
      }

      var flow = 0d;

      if (estimatedFlows.Count > 0)
      {
        flow = model2.Value * estimatedFlows.Sum();
      }

      // Two pumps at 0.1 and 0.15 with coefficient 0.8 over 600 s give 0.8 × 0.25 × 600 = 120.
      return flow * chronicle.Duration.TotalSeconds;
    }

    /// <summary>
    /// Computes the hourly flow from an influx infrastructure unit infrastructure units.
    /// </summary>
    /// <param name="context">The execution context.</param>
    /// <param name="model">The flow estimation model.</param>
    /// <param name="chronicles">The pumping chronicles.</param>
    /// <param name="startTime">The hour start time.</param>
    /// <param name="endTime">The hour end time.</param>
    /// <returns>The computed hourly flow.</returns>
    private static DataSample<double> ComputeFlow(
      IInfluxTaskExecutionContext context,
      PumpingFlowEstimationModel model,
      IEnumerable<PumpingChronicle> chronicles,
      DateTime startTime,
      DateTime endTime)
    {
      double flow = 0;

      // The pumping chronicles, ordered per start time
      List<PumpingChronicle> orderedChronicles = chronicles.OrderBy(c => c.StartTime).ToList();

      // The window starts at the latest long filling chronicle beginning at or before the hour
      // start and ends before the earliest long filling chronicle beginning at or after the hour
      // end.
      PumpingChronicle firstChronicle = orderedChronicles.LastOrDefault(c => c.StartTime <= startTime && c.IsAFillingChronicle && (c.Duration >= model.MinimumFillingDuration));
      PumpingChronicle lastChronicle = orderedChronicles.FirstOrDefault(c => c.StartTime >= endTime && c.IsAFillingChronicle && (c.Duration >= model.MinimumFillingDuration));

      if ((firstChronicle != null) && (lastChronicle != null))
      {
        // Includes firstChronicle and excludes lastChronicle, so the first filling period's zero
        // volume adds to the time but not to the volume.
        var middleChronicles = orderedChronicles.SkipWhile(c => !ReferenceEquals(c, firstChronicle))
                              .TakeWhile(c => !ReferenceEquals(c, lastChronicle));

        // Null volumes are skipped by Sum, so volume always has a value.
        double? volume = middleChronicles.Sum(c => c.Volume);
        double time = middleChronicles.Sum(c => c.Duration.TotalSeconds);

        if (volume.HasValue)
        {
          // A 600 s filling chronicle (volume 0) followed by a 300 s run of volume 90 gives 90 /
          // 900 = 0.1.
          flow = volume.Value / time;
        }

        // Zero total time gives NaN or infinity, and no sample is returned.
        if (!double.IsNaN(flow) && !double.IsInfinity(flow))
        {
          // Negative flows are still returned, but flagged as not valid.
          bool isValid = flow >= 0;

          return InfluxDataSampleHelper.CreateRaw(startTime, flow, isValid, DataSampleQuality.Measured);
        }
      }

      return null;
    }
  }
}
