namespace FendaVia.Influx.Client
{
  using System;
  using System.Runtime.Serialization;
  using FendaVia.Em2s;
  using FendaVia.Em2s.TimeSeries;
  using FendaVia.Em2s.Connectors;
  using FendaVia.Influx.Indicators;
  using Lordetro.Em2s.Application.Web.API.Abstractions.TimeSeries;
  using Lordetro.Aquadvanced.PumpAndEnergyMonitoring.Shared;

  /// <summary>
  /// Defines all javascript serializable incrementation.
  /// </summary>
  [KnownType(typeof(ClientDoubleNamedValue))]
  public abstract class ClientNamedValue
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ClientNamedValue"/> class.
    /// </summary>
    /// <param name="value">a <see cref="NamedValue"/>.</param>
    protected ClientNamedValue(NamedValue value)
    {
      this.Name = value.Name;
      this.Time = value.Time;
      // Validity starts as Valid. Derived classes may replace it through the protected setter.
      this.Validity = ClientDataSampleValidity.Valid;

      // Quality is mapped by enum member name. The client enum must keep a member named like each
      // server quality, or Enum.Parse throws ArgumentException.
      this.Quality = (ClientDataSampleQuality)(Enum.Parse(typeof(ClientDataSampleQuality), value.Quality.ToString()));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientNamedValue"/> class.
    /// </summary>
    /// <param name="name">the name of the value.</param>
    protected ClientNamedValue(string name)
    {
      this.Name = name;
      // A value built from a name only is stamped with the current time, and Quality keeps its
      // default.
      this.Time = DateTimeHelper.UtcNowInSeconds;
      this.Validity = ClientDataSampleValidity.Valid;
    }

    /// <summary>
    /// Get/Set the name.
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// Get/Set the UTC time in seconds.
    /// </summary>
    public DateTime Time { get; private set; }

    /// <summary>
    /// Get/Set the current validity of the value.
    /// </summary>
    public ClientDataSampleValidity Validity { get; protected set; }

    /// <summary>
    /// Gets the data quality combining the <see cref="Validity"/> and the <see cref="DataSampleState"/>
    /// </summary>
    public ClientDataSampleQuality Quality { get; private set; }

    /// <summary>
    /// ClientDoubleNamedValue sets this from its constructor argument, whose default is 0.
    /// </summary>
    public DataSampleValidityStatus DataSampleValidityStatus { get; set; }

    /// <summary>
    /// Gets the formatted value string representation.
    /// </summary>
    public string FormattedValue { get; protected set; }

    /// <summary>
    /// Gets the display value string representation.
    /// </summary>
    public string DisplayValue { get; protected set; }
  }
}
