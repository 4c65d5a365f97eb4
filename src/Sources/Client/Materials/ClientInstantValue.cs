namespace FendaVia.Influx.Client
{
  using System;
  using System.Diagnostics;
  using FendaVia.Em2s;
  using FendaVia.Em2s.TimeSeries;

  /// <summary>
  /// Provides a double value and time to be used by Gnu plot.
  /// </summary>
  [DebuggerDisplay("{Time} => {Value}")]
  public class ClientInstantValue : ClientFormattedDoubleValue
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ClientInstantValue"/> class.
    /// </summary>
    /// <param name="sample">the <see cref="FormattedDataSample{Double}"/> to use to create this instance.</param>
    public ClientInstantValue(FormattedDataSample<double> sample) : base(sample)
    {
      ValidationHelper.IsNotNull(sample);

      this.Time = sample.Time;
      this.IsValid = sample.IsValid;
      this.DisplayValue = sample.DisplayValue;
      this.FormattedValue = sample.FormattedValue;

      // Value is only overwritten for present samples. Missing samples keep the null Value set by
      // the base constructor.
      if (DataSampleHelper.IsNotMissing(sample))
      {
        this.Value = sample.Value;
        this.IsMissing = false;
      }
      else
      {
        this.IsMissing = true;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientInstantValue"/> class.
    /// </summary>
    /// <param name="time">the value time representativeness.</param>
    /// <param name="formattedValue">the value.</param>
    public ClientInstantValue(DateTime time, ClientFormattedDoubleValue formattedValue) : base(formattedValue.Value, formattedValue.FormattedValue, formattedValue.DisplayValue)
    {
      this.Time = time;
      // This constructor always marks the value valid and present. CreateEmptyWithTime overrides
      // both flags afterwards.
      this.IsValid = true;
      this.IsMissing = false;
    }

    /// <summary>
    /// Get/Set the time of the double value.
    /// </summary>
    public DateTime Time { get; set; }

    /// <summary>
    /// Get/Set the validity of the double value.
    /// </summary>
    public bool IsValid { get; set; }

    /// <summary>
    /// Indicates that the value is missing (no data was found in the database for this sample).
    /// </summary>
    public bool IsMissing { get; set; }

    /// <summary>
    /// Creates an empty instance.
    /// </summary>
    /// <returns>Returns the new instance.</returns>
    public static ClientInstantValue CreateEmpty()
    {
      // The time is the current UTC time from DateTimeHelper, so two empty instances made at
      // different moments differ in Time.
      return CreateEmptyWithTime(DateTimeHelper.UtcNowInSeconds);
    }

    /// <summary>
    /// Creates an empty instance.
    /// </summary>
    /// <param name="time">The sample time not available.</param>
    /// <returns>Returns the new instance.</returns>
    public static ClientInstantValue CreateEmptyWithTime(DateTime time)
    {
      // The initializer runs after the constructor, so IsValid and IsMissing end false and true
      // despite what the constructor sets.
      return new ClientInstantValue(time, ClientFormattedDoubleValue.CreateEmpty()) { Time = time, IsValid = false, IsMissing = true };
    }
  }
}
