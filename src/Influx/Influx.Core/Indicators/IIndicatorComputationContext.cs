using System;
using System.Collections.Generic;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Indicators;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    ///     Describes an indicator context.
    /// </summary>
    public interface IIndicatorComputationContext
    {
        /// <summary>
        ///     Gets the time corresponding to the end of the period when displaying post processing data.
        /// </summary>
        DateTime TimeForSamples { get; }

        /// <summary>
        ///     Gets the series.
        /// </summary>
        IEnumerable<ITimeSeries> Series { get; }

        /// <summary>
        /// These are the samples an ISamplesComputer reads when ComputeSamples is given this
        /// context.
        /// </summary>
        IEnumerable<DataSample<double>> Samples { get; }

        /// <summary>
        ///     Creates a sample.
        /// </summary>
        /// <param name="value">The value of the sample.</param>
        /// <returns>The sample.</returns>
        DataSample<double> CreateSample(double? value);

        /// <summary>
        /// Defaults to true, so a bare call marks post-processing valid; pass false to mark it
        /// invalid.
        /// </summary>
        void ValidatePostProcessing(bool isPostProcessingValid = true);
    }
}
