using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries;

/// <summary>
/// Represents a model time series source feeding a spatial time series.
/// </summary>
[DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "ModelSpatialDataSource")]
public class ModelSpatialDataSource : ModelDataSource<SpatialField>
{
}
