namespace FendaVia.Influx.Client
{
  using FendaVia.Em2s;

  /// <summary>
  /// Provides a formatted double value.
  /// </summary>
  public class ClientFormattedDoubleValue 
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ClientFormattedDoubleValue"/> class.
    /// </summary>
    public ClientFormattedDoubleValue()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientFormattedDoubleValue"/> class.
    /// </summary>
    /// <param name="value">The double value.</param>
    /// <param name="formattedValue">The formatted value.</param>
    /// <param name="displayValue">The display value.</param>
    public ClientFormattedDoubleValue(double? value, string formattedValue, string displayValue)
    {
      this.Value = value;
      this.FormattedValue = formattedValue;
      this.DisplayValue = displayValue;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientFormattedDoubleValue"/> class from a formatted sample.
    /// </summary>
    /// <param name="sample">The formatted sample; a missing sample gives no value.</param>
    public ClientFormattedDoubleValue(FendaVia.Em2s.TimeSeries.FormattedDataSample<double> sample)
      : this(sample.IsMissing ? null : sample.Value, sample.FormattedValue, sample.DisplayValue)
    {
    }

    /// <summary>
    /// Get the optional double value.
    /// </summary>
    public double? Value { get; set; }

    /// <summary>
    /// The value property used by the service object model in the UI.
    /// </summary>
    public string FormattedValue { get; set; }

    /// <summary>
    /// The value property used by the reports.
    /// </summary>
    public string DisplayValue { get; set; }

    /// <summary>
    /// Creates an empty <see cref="ClientFormattedDoubleValue"/> instance.
    /// </summary>
    /// <returns>Returns the new <see cref="ClientFormattedDoubleValue"/> instance.</returns>
    public static ClientFormattedDoubleValue CreateEmpty()
    {
      // Gives a null Value with "---" in both strings.
      return Create(null);
    }

    /// <summary>
    /// Creates a new <see cref="ClientFormattedDoubleValue"/> instance.
    /// </summary>
    /// <param name="value">The double value.</param>
    /// <param name="quantity">The <see cref="Quantity"/> to transform the the value.</param>
    /// <returns>Returns the new <see cref="ClientFormattedDoubleValue"/> instance.</returns>
    public static ClientFormattedDoubleValue Create(double? value, Quantity quantity)
    {
      // A missing value or a null quantity falls back to plain formatting, with no unit
      // conversion.
      if (quantity == null || !value.HasValue)
      {
        return Create(value);
      }

      // The returned Value is in the quantity's display unit, not the unit passed in.
      return quantity.ConvertAndFormatToDisplayUnit(value.Value);
    }

    /// <summary>
    /// Creates a new <see cref="ClientFormattedDoubleValue"/> instance.
    /// </summary>
    /// <param name="value">The double value.</param>
    /// <returns>Returns the new <see cref="ClientFormattedDoubleValue"/> instance.</returns>
    public static ClientFormattedDoubleValue Create(double? value)
    {
      // "---" is the placeholder a missing value shows in both the UI and report strings.
      var formattedValue = "---";
      if (value.HasValue)
      {
        formattedValue = UIExtensions.ToUIValue(value);
      }

      // Without a quantity there is no separate report format, so both strings are the same.
      return new ClientFormattedDoubleValue(value, formattedValue, formattedValue);
    }
  }
}
