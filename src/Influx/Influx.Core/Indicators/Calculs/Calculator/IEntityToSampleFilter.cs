#region Using Directives

using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;

#endregion

namespace FendaVia.Influx.Indicators.Calculs.Calculator
{
    /// <summary>
    /// Exposed through IIndicatorContext.ScalarSampleFilter; works per sample, with no access to
    /// the series.
    /// </summary>
    public interface IScalarSampleFilter
    {
        /// <summary>
        ///     Determine if a sample should be used to compute the result.
        /// </summary>
        /// <param name="sample"></param>
        /// <returns></returns>
        bool CanUseSample(DataSample<double> sample);
    }
}
