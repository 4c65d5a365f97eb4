using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx;

/// <summary>
/// Source of a task's performance time series: the execution times that the task saves itself
/// (see <see cref="Execution.PerformanceTimeSeriesScope"/>).
/// </summary>
[DataContract(Namespace = Consts.DataContractNamespace)]
[LocalizableDisplayName(typeof(SystemResourcesUI), "PerformanceTimeSeriesDataSource")]
public class PerformanceTimeSeriesDataSource : ModelDataSource<double>
{
}
