/*
 * Shared precondition for the calculators: null or empty input yields false, so they return null,
 * while any missing sample throws instead of being skipped.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    internal abstract class BaseDataSamplesCalculator
    {
        internal bool AreDataSamplesValid(IEnumerable<DataSample<double>> dataSamples)
        {
            if (dataSamples is null || !dataSamples.Any())
            {
                return false;
            }

            if (dataSamples.Any(sample => sample.IsMissing))
            {
                throw new InvalidOperationException("No missing samples are allowed in data samples calculator.");
            }

            return true;
        }
    }
}
