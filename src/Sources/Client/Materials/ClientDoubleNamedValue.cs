namespace FendaVia.Influx.Client
{
  using FendaVia.Influx.Indicators;
  using FendaVia.Em2s;
  using Lordetro.Em2s.Application.Web.API.Abstractions.TimeSeries;

  /// <summary>
  /// Defines all javascript serializable that provides the double value.
  /// </summary>
  public class ClientDoubleNamedValue : ClientNamedValue
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ClientDoubleNamedValue"/> class.
    /// </summary>
    /// <param name="doubleNamedValue">a server <see cref="DoubleNamedValue"/> value.</param>
    public ClientDoubleNamedValue(DoubleNamedValue doubleNamedValue)
      : this(doubleNamedValue, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientDoubleNamedValue"/> class.
    /// </summary>
    /// <param name="doubleNamedValue">a server <see cref="DoubleNamedValue"/> value.</param>
    /// <param name="quantity">The quantity used to format the value.</param>
    /// <param name="validityStatus">the data sample validity status.</param>
    public ClientDoubleNamedValue(DoubleNamedValue doubleNamedValue, Quantity quantity, DataSampleValidityStatus validityStatus = 0)
      : base(doubleNamedValue)
    {
      this.Value = doubleNamedValue.Value;
      // This replaces the Valid default set by the base constructor with the server's own validity
      // flag.
      this.Validity = doubleNamedValue.IsValid
        ? ClientDataSampleValidity.Valid
        : ClientDataSampleValidity.Invalid;

      this.DataSampleValidityStatus = validityStatus;

      // With a null quantity this only formats the value. Otherwise Value, FormattedValue and
      // DisplayValue all come from the quantity's display unit, so Value may differ from the raw
      // server value.
      var formattedValue = ClientFormattedDoubleValue.Create(doubleNamedValue.Value, quantity);
      this.Value = formattedValue.Value;
      this.FormattedValue = formattedValue.FormattedValue;
      this.DisplayValue = formattedValue.DisplayValue;

      // This must stay after the validity assignment: a missing value becomes Missing whatever
      // IsValid said.
      if (!doubleNamedValue.Value.HasValue)
      {
        this.Validity = ClientDataSampleValidity.Missing;
      }
    }

    /// <summary>
    /// Get the optional double value.
    /// </summary>
    public double? Value { get; private set; }
  }
}
