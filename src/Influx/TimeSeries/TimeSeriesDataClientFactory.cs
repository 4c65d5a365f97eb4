namespace FendaVia.Influx.TimeSeries;

/// <summary>
/// The module's <see cref="ITimeSeriesDataClientFactory"/>.
/// </summary>
public partial class TimeSeriesDataClientFactory : ITimeSeriesDataClientFactory
{
}
