namespace FendaVia.Influx.Client
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using FendaVia.Em2s;
  using FendaVia.Influx.SpecializedRepositories;

  /// <summary>
  /// Defines all javascript serializable structure for rain event.
  /// </summary>
  public class ClientRainEvent
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ClientRainEvent" /> class.
    /// </summary>
    /// <param name="rainEvent">the rain event from the server.</param>
    /// <param name="precipitationQuantity">The quantity to transform the the value and format.</param>
    /// <param name="intensityQuantity">The quantity to transform the the value and format.</param>
    public ClientRainEvent(
      RainEvent rainEvent,
      Quantity precipitationQuantity,
      Quantity intensityQuantity)
    {
      // All three arguments are required. The precipitation quantity is used unconditionally for
      // ReturnPeriod and Accumulations, even when the event's own accumulation is missing.
      ValidationHelper.IsNotNull(rainEvent);
      ValidationHelper.IsNotNull(precipitationQuantity);
      ValidationHelper.IsNotNull(intensityQuantity);

      this.Id = rainEvent.Id;
      this.EndTime = rainEvent.EndTime;
      this.EntityId = rainEvent.EntityId;
      this.StartTime = rainEvent.StartTime;
      this.Duration = rainEvent.Duration;

      // DryPeriod stays null when it is absent or not positive. Only a span longer than zero ticks
      // is turned into a UI string.
      if (rainEvent.DryPeriod.HasValue)
      {
        if (rainEvent.DryPeriod.Value.Ticks > 0)
        {
          this.DryPeriod = rainEvent.DryPeriod.Value.ToUIString();
        }
      }

      // The default is an empty, invalid, missing value stamped with the event start, so present
      // and missing values carry the same time.
      var accumulation = ClientInstantValue.CreateEmptyWithTime(rainEvent.StartTime);
      if (rainEvent.Accumulation.HasValue)
      {
        var formattedAccumulation = precipitationQuantity.ConvertAndFormatToDisplayUnit(rainEvent.Accumulation.Value);
        // The empty default is replaced only when the event has an accumulation. The value is
        // converted to the display unit.
        accumulation = new ClientInstantValue(rainEvent.StartTime, formattedAccumulation);
      }

      this.Accumulation = accumulation;

      // Intensity follows the same rule as accumulation, using the intensity quantity.
      var intensity = ClientInstantValue.CreateEmptyWithTime(rainEvent.StartTime);
      if (rainEvent.Intensity.HasValue)
      {
        var formattedIntensity = intensityQuantity.ConvertAndFormatToDisplayUnit(rainEvent.Intensity.Value);
        intensity = new ClientInstantValue(rainEvent.StartTime, formattedIntensity);
      }

      this.Intensity = intensity;
      // The list is assigned by reference, so changes to the server event's list show through
      // here.
      this.Types = rainEvent.Types;
      this.VariationCoefficient = rainEvent.VariationCoefficient;
      // ReturnPeriod is converted unconditionally. A null return period throws inside
      // ClientRainEventAccumulation.
      this.ReturnPeriod = new ClientRainEventAccumulation(rainEvent.ReturnPeriod, precipitationQuantity);
      // The accumulations are converted once into an array. A null sequence throws.
      this.Accumulations = rainEvent.Accumulations.Select(accumulation => new ClientRainEventAccumulation(accumulation, precipitationQuantity)).ToArray();
    }

    /// <summary>
    /// Get/Set the Id.
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// Get/Set the entityId.
    /// </summary>
    public Guid EntityId { get; set; }

    /// <summary>
    /// Get/Set the start time of the event.
    /// </summary>
    public DateTime StartTime { get; set; }

    /// <summary>
    /// Get/Set the optional the end time of the event.
    /// </summary>
    public DateTime? EndTime { get; set; }

    /// <summary>
    /// Get/Set the optional duration of the event.
    /// </summary>
    public TimeSpan? Duration { get; set; }

    /// <summary>
    /// Get/Set the dry period of the event.
    /// </summary>
    public string DryPeriod { get; set; }

    /// <summary>
    /// Get/Set the current accumulation of the event.
    /// </summary>
    public ClientInstantValue Accumulation { get; set; }

    /// <summary>
    /// Get/Set the peak or average intensity of event.
    /// </summary>
    public ClientInstantValue Intensity { get; set; }

    /// <summary>
    /// Get/Set maxmimum return period accumulation
    /// </summary>
    public ClientRainEventAccumulation ReturnPeriod { get; set; }

    /// <summary>
    /// Get/Set all type this event has under a return period accumulation.
    /// </summary>
    public List<RainType> Types { get; set; }

    /// <summary>
    /// Get/Set the variation coefficient of the rain event.
    /// </summary>
    public double? VariationCoefficient { get; set; }

    /// <summary>
    /// Get/Set accumulations corresponding to the events.
    /// </summary>
    public ClientRainEventAccumulation[] Accumulations { get; set; }
  }
}
