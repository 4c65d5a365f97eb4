using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    ///     Describes the context of an indicator computation corresponding to individual series (useful for instant indicators
    ///     and times series).
    /// </summary>
    /// <remarks>This context can only be used for indicators that can be computed on each individual series.</remarks>
    public interface IIndicatorSeriesComputationContext : IIndicatorComputationContext
    {
        /// <summary>
        ///     Gets the time corresponding to the end of the period when displaying post processing data.
        /// </summary>
        DateTime Time { get; }

        /// <summary>
        ///     Gets a sample (for a given time serie) based on context time (if available).
        /// </summary>
        /// <param name="serie">The time serie.</param>
        /// <returns>The scalar data sample or an invalid one if time serie is null</returns>
        DataSample<double> GetSample(ITimeSeries serie);
    }
}
