using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries;

/// <summary>
/// Represents a forecast time series source that can be feeded by a model.
/// </summary>
[DataContract(Name = "ModelDataSourceOf{0}", Namespace = "http://schemas.vendor.example/influx/1.0.0")]
[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "ModelDataSource")]
public abstract class ModelDataSource<T> : InfluxTimeSeriesSource<T>, IModelDataSource
{
	#region Constructors & destructor

	/// <summary>
	/// Scale and offset defaults come from the InfluxTimeSeriesSource constructor, which runs
	/// before this one.
	/// </summary>
	protected ModelDataSource()
	{
	}

	#endregion
}
