using System;
using System.Collections.Generic;
using FendaVia.Influx.Indicators.Calculs.Calculator;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    ///     Describes the context necessary for the computation of an indicator result (grouping indicator sample and
    ///     series).
    /// </summary>
    /// <remarks>This context should be passed as a parameter of <see cref="IIndicatorManager" />.</remarks>
    public interface IIndicatorContext
    {
        /// <summary>
        ///     Gets the start time of the period for which the indicator is computed.
        /// </summary>
        DateTime StartTime { get; }

        /// <summary>
        ///     Gets the end time of the period for which the indicator is computed.
        /// </summary>
        DateTime EndTime { get; }

        /// <summary>
        /// Optional, unlike StartTime and EndTime; null when no snapshot time is given.
        /// </summary>
        DateTime? SnapshotTime { get; }

        /// <summary>
        ///     Gets the aggregation time step of the indicator.
        /// </summary>
        TimeSpan AggregationPeriod { get; }

        /// <summary>
        ///     Gets the compute period (i.e Day, Sample, ...)
        /// </summary>
        ComputePeriod ComputePeriod { get; }

        /// <summary>
        /// Get-only, unlike IncludePreviousDataSamples, so it stays fixed for the life of the
        /// context.
        /// </summary>
        bool IncludeDataSampleOnIntervalEnd { get; }

        /// <summary>
        ///     Gets a collection of time series to compute.
        /// </summary>
        IEnumerable<ScalarTimeSeries> TimeSeries { get; }

        /// <summary>Gets or sets whether previous data samples should be included.</summary>
        bool IncludePreviousDataSamples { get; set; }

        /// <summary>Gets the validation functions associated.</summary>
        IEnumerable<Func<double?, bool>> ValidationFunctions { get; }

        /// <summary>
        ///     Gets the sample computer used to aggregate values for each sample computed (for all series together).
        /// </summary>
        ISamplesComputer SamplesAggregationComputer { get; }

        /// <summary>
        ///     Gets the sample computer used to aggregate values of a given series (in time).
        /// </summary>
        ISamplesComputer SeriesAggregationComputer { get; }

        /// <summary>
        /// Receives the whole DataSample, whereas each ValidationFunctions entry sees only a
        /// double? value.
        /// </summary>
        IScalarSampleFilter ScalarSampleFilter { get; }

        /// <summary>Registers a function used to validate a sample.</summary>
        void RegisterValidatationFunctions(IEnumerable<Func<double?, bool>> validationFunctions);
    }
}
