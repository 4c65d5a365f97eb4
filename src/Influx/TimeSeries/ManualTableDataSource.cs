using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries;

/// <summary>
/// Represents a manual measure tablular time series source.
/// </summary>
[DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "ManualTableDataSource")]
public class ManualTableDataSource : ManualDataSource<TableField>
{
}
