using System;
using System.Collections.Generic;

namespace FendaVia.Influx.Entities.Models
{
  /// <summary>
  /// Represent a time chronicle that identifies the pumps that are running during that time, and the associated flow volume.
  /// </summary>
  public class PumpingChronicle
  {
    /// <summary>
    /// Initializes a new instance of the class <see cref="PumpingChronicle" />.
    /// </summary>
    /// <param name="startTime">The chronicle start time.</param>
    public PumpingChronicle(DateTime startTime)
    {
      // EndTime stays DateTime.MinValue until it is set, which makes Duration negative;
      // GetPumpingChronicles drops chronicles still in that state.
      StartTime = startTime;
      Pumps = new List<Pump>();
    }

    /// <summary>
    /// Gets or sets the chronicle start time.
    /// </summary>
    public DateTime StartTime { get; set; }

    /// <summary>
    /// Gets or sets the chronicle end time.
    /// </summary>
    public DateTime EndTime { get; set; }

    /// <summary>
    /// Gets the chronicle duration.
    /// </summary>
    public TimeSpan Duration => EndTime - StartTime;

    /// <summary>
    /// Gets the pumps that are running during this chronicle.
    /// </summary>
    public List<Pump> Pumps { get; private set; }

    /// <summary>
    /// Gets or sets the chronicle flow volume.
    /// </summary>
    public double? Volume { get; set; }

    /// <summary>
    /// No pump runs during this chronicle, so it counts as a filling period, and its outgoing
    /// volume is set to 0.
    /// </summary>
    public bool IsAFillingChronicle => Pumps.Count == 0;
  }
}
