using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries;

/// <summary>
/// Represents a measure time series source that can be manually fed by the user.
/// </summary>
[DataContract(Name = "ManualDataSourceOf{0}", Namespace = "http://schemas.vendor.example/influx/1.0.0")]
[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "ManualDataSource")]
public abstract class ManualDataSource<T> : InfluxTimeSeriesSource<T>, IManualDataSource
{
	protected ManualDataSource()
	{
		// Initialize data unit
		this.DataUnitReference = new EntityReference<Unit>();
	}

	#region Public properties

	#region DataUnit

	/// <summary>
	/// Gets or sets the data unit.
	/// </summary>
	/// <value>
	/// The data unit.
	/// </value>
	public Unit DataUnit
	{
		get
		{
			return this.DataUnitReference.Instance;
		}
		set
		{
			this.DataUnitReference.Instance = value;
		}
	}

	#endregion

	#endregion

	#region Private properties

	#region DataUnitReference

	/// <summary>
	/// Gets or sets a reference to the data unit.
	/// </summary>
	/// <value>
	/// A reference to the data unit.
	/// </value>
	[DataMember(Name = "DataUnit")]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "DataUnit")]
	EntityReference<Unit> DataUnitReference { get; set; }

	#endregion

	#endregion

	#region Public methods

	/// <summary>
	/// Validates the specified context.
	/// </summary>
	/// <param name="context">The context.</param>
	public override void Validate(IConfigurationVersionObjectValidationContext context)
	{
		base.Validate(context);

		// A missing data unit skips all checks. Each return stops the later checks, which
		// dereference the quantity and its unit.
		if (this.DataUnit != null)
		{
			if (TimeSeries.Quantity == null)
			{
				context.AddPropertyError(this.TimeSeries.GetType().GetProperty(nameof(TimeSeries.Quantity)), StringHelper.FormatCurrentCulture(TimeSeriesResourcesUI.DataUnitMissing, this.TimeSeries.Name));
				return;
			}

			if (TimeSeries.Quantity.Unit == null)
			{
				context.AddPropertyError<Unit>(() => TimeSeries.Quantity.Unit, StringHelper.FormatCurrentCulture(TimeSeriesResourcesUI.UnitInQuantityMissing, TimeSeries.Quantity.Name, this.TimeSeries.Name));
				return;
			}

			// Only the dimension is compared, so different units of the same dimension pass.
			if (TimeSeries.Quantity.Unit.Dimension != this.DataUnit.Dimension)
			{
				context.AddPropertyError<Dimension>(() => this.TimeSeries.Quantity.Unit.Dimension, StringHelper.FormatCurrentCulture(TimeSeriesResourcesUI.DimensionDifferent, this.DataUnit.Name, this.TimeSeries.Quantity.Unit.Name, this.TimeSeries.Quantity.Name));
			}
		}
	}

	#endregion
}
