/*
 * Reduces an array of double samples inside a start–end window to one sample.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx
{
    public interface ISingleDataSampleResultAggregator
    {
        DataSample<double> AggregateDataSamples(
            DataSample<double>[] dataSamples, DateTime startTime, DateTime endTime);
    }
}
