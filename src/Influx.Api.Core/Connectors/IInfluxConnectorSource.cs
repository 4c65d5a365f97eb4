/*
 * A data-connector time-series source that also reports its connector status.
 */
namespace FendaVia.Influx
{
    public interface IInfluxConnectorSource : FendaVia.Em2s.TimeSeries.IDataConnectorTimeSeriesSource
    {
        ConnectorStatus Status { get; }
    }
}
