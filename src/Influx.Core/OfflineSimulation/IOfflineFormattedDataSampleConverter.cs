using FendaVia.Influx.Execution;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.OfflineSimulation
{
    /// <summary>
    ///     Describes an object that is capable of providing a formatted data sample corresponding to given data sample.
    /// </summary>
    /// <remarks>
    ///     The most common usage for this interface is when running offline simulation to save formatted results
    ///     (e.g. to display value according to measure system setup, round number, ...).
    /// </remarks>
    public interface IOfflineFormattedDataSampleConverter
    {
        /// <summary>
        ///     Gets the formatted data sample corresponding to a given data sample.
        /// </summary>
        /// <param name="quantity">The quantity of the time series on which format is based.</param>
        /// <param name="dataSample">The data sample.</param>
        /// <returns>The formatted data sample.</returns>
        FormattedDataSample<double> GetFormattedDataSample(Quantity quantity, DataSample<double> dataSample);
    }
}
