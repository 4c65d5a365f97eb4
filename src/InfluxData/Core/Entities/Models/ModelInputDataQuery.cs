/*
 * Describes a time window for requesting model input data. The window is checked on construction
 * to be UTC, in whole seconds and ordered. The shorter constructors chain down with a zero time
 * step and no sample synchronization.
 */
using System;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities
{
    public class ModelInputDataQuery
    {
        public ModelInputDataQuery(DateTime startTime, DateTime endTime)
            : this(startTime, endTime, TimeSpan.Zero)
        {
        }

        public ModelInputDataQuery(DateTime startTime, DateTime endTime, TimeSpan timeStep)
            : this(startTime, endTime, timeStep, false)
        {
        }

        public ModelInputDataQuery(DateTime startTime, DateTime endTime, TimeSpan timeStep, bool synchronizeDataSamples)
        {
            ValidationHelper.IsUtcDateTime(startTime);
            ValidationHelper.IsUtcDateTime(endTime);
            ValidationHelper.HasNoMillisecond(startTime);
            ValidationHelper.HasNoMillisecond(endTime);
            ValidationHelper.HasNoMillisecond(timeStep);
            ValidationHelper.IsGreaterOrEqualThan(endTime, startTime);

            StartTime = startTime;
            EndTime = endTime;
            TimeStep = timeStep;
            // One flag sets both beginning and ending synchronization; to make them differ, assign
            // the two properties separately after construction.
            SynchronizeBeginningDataSample = synchronizeDataSamples;
            SynchronizeEndingDataSample = synchronizeDataSamples;
            UseDiscreteMode = false;
            AggregatedDataSampleTimePosition = AggregatedDataSampleTimePositions.Begin;
        }

        /// <summary>
        /// The setters skip the constructor checks, so values assigned later are not validated as
        /// UTC, whole-second or ordered.
        /// </summary>
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public TimeSpan TimeStep { get; set; }

        public bool SynchronizeBeginningDataSample { get; set; }

        public bool SynchronizeEndingDataSample { get; set; }

        public bool RemoveConstantValues { get; set; }

        public bool UseDiscreteMode { get; set; }

        public AggregatedDataSampleTimePositions AggregatedDataSampleTimePosition { get; set; }

        public TimeSpan? MaximumLookpPeriodForBestData { get; set; }

    }
}
