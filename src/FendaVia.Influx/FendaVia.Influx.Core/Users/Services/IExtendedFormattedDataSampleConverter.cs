/*
 * Extends IFormattedDataSampleConverter with the formatting of a double sample for a given
 * Quantity.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Users
{
    public interface IExtendedFormattedDataSampleConverter : IFormattedDataSampleConverter
    {
        FormattedDataSample<double> GetFormattedDataSample(Quantity quantity, DataSample<double> dataSample);
    }
}
