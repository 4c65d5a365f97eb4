namespace FendaVia.Influx.Client
{
  using System;
  using FendaVia.Em2s;
  using FendaVia.Influx.SpecializedRepositories;

  /// <summary>
  /// Defines all javascript serializable structure for rain accumulation.
  /// </summary>
  public class ClientRainEventAccumulation
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ClientRainEventAccumulation" /> class.
    /// </summary>
    /// <param name="returnPeriod">the return period from the server.</param>
    /// <param name="precipitationQuantity">The quantity to transform the the value and format.</param>
    public ClientRainEventAccumulation(ReturnPeriod returnPeriod, Quantity precipitationQuantity)
    {
      this.Period = returnPeriod.AccumulationPeriod;
      this.Label = returnPeriod.Label;

      // The accumulation is always converted to the display unit. There is no missing-value path
      // here.
      var accumulation = precipitationQuantity.ConvertAndFormatToDisplayUnit(returnPeriod.Accumulation);
      // This is stamped with the current UTC time at construction, not with any time taken from
      // the return period.
      this.Accumulation = new ClientInstantValue(DateTimeHelper.UtcNowInSeconds, accumulation);
    }

    /// <summary>
    /// Get/Set the time span of the return period.
    /// </summary>
    public TimeSpan Period { get; set; }

    /// <summary>
    /// Get/Set the accumulation of the event.
    /// </summary>
    public ClientInstantValue Accumulation { get; set; }

    /// <summary>
    /// Get/Set column title.
    /// </summary>
    public string Label { get; set; }
  }
}
