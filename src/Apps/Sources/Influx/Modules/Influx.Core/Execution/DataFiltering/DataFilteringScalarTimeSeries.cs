/*
 * Turns a scalar time series into the time intervals during which its valid samples satisfy a
 * configured condition. Samples for the requested range are scanned in order. A matching sample
 * opens a run, and the first sample that does not match closes the run at that sample's time.
 * Being an iterator, nothing runs, not even the null check on Condition, until the caller
 * enumerates.
 */
namespace FendaVia.Influx.Execution
{
    using System;
    using System.Collections.Generic;
    using FendaVia.Em2s;
    using FendaVia.Influx.Entities;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.TimeSeries;

    public class DataFilteringScalarTimeSeries : DataFilteringSource
    {
        public ScalarTimeSeries TimeSeries { get; set; }

        public ConfigurationCondition Condition { get; set; }

        public override IEnumerable<FiniteIntervalTime> GetIntervals(DateTime startTime, DateTime endTime)
        {
            ValidationHelper.IsNotNull(this.Condition);

            DataSample<double>[] samples = this.TimeSeries.GetValidDataSamples(startTime, endTime, true);
            if (samples.Length != 0)
            {
                DateTime? begin = null;
                DateTime? end = null;

                int index = 0;

                foreach (DataSample<double> dataSample in samples)
                {
                    if (this.Condition.IsConditionVerified(dataSample.Value))
                    {
                        if (!begin.HasValue)
                        {
                            // A run that starts at the first sample is stretched back to the
                            // requested startTime, so a match at the head covers the range from
                            // its start.
                            begin = index == 0
                                        ? startTime
                                        : dataSample.Time;
                        }

                        // Example: samples at 10:00 (match), 10:10 (match) and 10:20 (no match)
                        // yield the interval from startTime to 10:20. If instead the last sample
                        // matches, the open run ends at endTime.
                        if (index == (samples.Length - 1))
                        {
                            end = endTime;
                        }
                        else
                        {
                            end = dataSample.Time;
                        }
                    }
                    else if (begin.HasValue)
                    {
                        end = dataSample.Time;
                        yield return new FiniteIntervalTime(begin.Value, end.Value);
                        begin = null;
                        end = null;
                    }

                    index++;
                }

                // Emits the run that was still open when the samples ran out.
                if (begin.HasValue && end.HasValue)
                {
                    yield return new FiniteIntervalTime(begin.Value, end.Value);
                }
            }
        }
    }
}
