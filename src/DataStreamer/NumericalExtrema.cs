namespace FendaVia.Influx;

/// <summary>
/// The range of values a color scale spreads over (minimum and maximum, either unknown).
/// </summary>
public sealed class NumericalExtrema
{
	private NumericalExtrema(double? minimum, double? maximum)
	{
		Minimum = minimum;
		Maximum = maximum;
	}

	public double? Minimum { get; }

	public double? Maximum { get; }

	public static NumericalExtrema Create(double? minimum, double? maximum) => new NumericalExtrema(minimum, maximum);

	/// <summary>
	/// Whether the range can be used: both bounds known, finite, the maximum above the minimum.
	/// </summary>
	public bool isValid()
	{
		return Minimum.HasValue && Maximum.HasValue
		       && double.IsFinite(Minimum.Value) && double.IsFinite(Maximum.Value)
		       && Maximum.Value > Minimum.Value;
	}

	public override string ToString() => "[" + Minimum + ", " + Maximum + "]";
}
