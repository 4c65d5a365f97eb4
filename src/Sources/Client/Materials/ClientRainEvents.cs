namespace FendaVia.Influx.Client
{
  using System.Collections.Generic;

  /// <summary>
  /// Defines all javascript serializable structure for collecting rain event and event details.
  /// </summary>
  public class ClientRainEvents
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ClientRainEvents"/> class.
    /// </summary>
    public ClientRainEvents()
    {
      // The setters are private, so the lists start empty and callers fill these instances.
      // Events, Legend and Types are never null.
      this.Events = new List<ClientRainEvent>();
      this.Legend = new List<ColorScaleLabelValue>();
      this.Types = new List<ClientDoubleNamedValue>();
    }

    /// <summary>
    /// Get/Set the list of rain events.
    /// </summary>
    public List<ClientRainEvent> Events { get; private set; }

    /// <summary>
    /// Get/Set the list of event legend information.
    /// </summary>
    public List<ColorScaleLabelValue> Legend { get; private set; }

    /// <summary>
    /// Get/Et the list of event types and corresponding accumulations.
    /// </summary>
    public List<ClientDoubleNamedValue> Types { get; private set; }
  }
}
