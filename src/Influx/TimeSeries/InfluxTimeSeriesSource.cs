using System.Linq.Expressions;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Influx.TimeSeries;

/// <summary>
/// Represents an Influx time series source.
/// </summary>
[DataContract(Name = "InfluxTimeSeriesSourceOf{0}", Namespace = "http://schemas.vendor.example/influx/1.0.0")]
public abstract class InfluxTimeSeriesSource<T> : TimeSeriesSource<T>
{
	#region Constructors & destructor

	protected InfluxTimeSeriesSource()
	{
		// The defaults of offset 0 and scale 1 leave values unchanged. Data contract
		// deserialization does not run this constructor.
		this.DataOffset = 0d;
		this.DataScale = 1d;
	}

	#endregion

	#region DataScale

	/// <summary>
	/// Gets or sets the data scale.
	/// </summary>
	/// <value>
	/// Defines the scale as a coefficient to multiply the data value by. Used in addition with the <see cref="InfluxTimeSeriesSource{T}.DataOffset"/>.
	/// </value>
	[DataMember]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "DataScale")]
	public double DataScale { get; set; }

	#endregion

	#region DataOffset

	/// <summary>
	/// Gets or sets the data offset.
	/// </summary>
	/// <value>
	/// Defines the offset as a constant to add or subtract the data value by. Used in addition with the <see cref="InfluxTimeSeriesSource{T}.DataScale"/>.
	/// </value>
	[DataMember]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "DataOffset")]
	public double DataOffset { get; set; }

	#endregion

	#region Public methods

	/// <summary>
	/// Validates the specified validation context.
	/// </summary>
	/// <param name="context">The validation context.</param>
	public override void Validate(IObjectValidationContext context)
	{
		base.Validate(context);

		// A scale of exactly 0 is only warned about. Any other value, negative included, is
		// accepted.
		if (this.DataScale == 0d)
		{
			context.AddPropertyWarning(() => DataScale, TimeSeriesResourcesUI.DataScaleError, AttributeHelper.GetDisplayName(ReflectionHelper.GetProperty<InfluxTimeSeriesSource<T>>(s => s.DataScale)));
		}
	}

	#endregion
}
