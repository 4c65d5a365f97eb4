namespace FendaVia.Influx.TimeSeries;

/// <summary>
/// Factory of the clients that read and write time series data for the module's consumers; registered as a singleton by
/// the core module. Its members are added with the consumers that use them.
/// </summary>
public partial interface ITimeSeriesDataClientFactory
{
}
