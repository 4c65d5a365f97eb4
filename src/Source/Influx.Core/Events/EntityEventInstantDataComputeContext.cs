using System;
using System.Collections.Generic;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// The time context for the entity event compute method.
    /// </summary>
    /// <remarks>
    /// Instances of this type are thread-safe.
    /// </remarks>
    public sealed class EntityEventInstantDataComputeContext
    {
        private readonly IReadOnlyDictionary<ScalarTimeSeries, DataSample<double>> inputsWithDataSamples;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityEventInstantDataComputeContext"/> class.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="inputsWithDataSamples">The inputs with data samples.</param>
        public EntityEventInstantDataComputeContext(DateTime time, IReadOnlyDictionary<ScalarTimeSeries, DataSample<double>> inputsWithDataSamples)
        {
            // Both guards run before any field is set.
            time.IsUtcDateTime(nameof(time));
            inputsWithDataSamples.IsNotNull(nameof(inputsWithDataSamples));

            this.Time = time;
            this.inputsWithDataSamples = inputsWithDataSamples;
        }

        public DateTime Time { get; }

        /// <summary>
        /// Throws KeyNotFoundException for a series that was not among the registration's sources.
        /// The sample returned may be a missing marker rather than a measured value.
        /// </summary>
        public DataSample<double> Get(ScalarTimeSeries input)
        {
            return this.inputsWithDataSamples[input];
        }
    }
}
