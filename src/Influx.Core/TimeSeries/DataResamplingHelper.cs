/*
 * Estimates a value at a given time from the two samples around it by straight-line interpolation.
 * The DataSample overload rejects missing samples and passes the times and values to the TimeValue
 * overload, which does the arithmetic. The result is wrapped as a raw sample, with true and
 * default quality passed.
 */
using System;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    public static class DataResamplingHelper
    {
        public static DataSample<double> LinearlyInterpolate(DateTime time, DataSample<double> previous, DataSample<double> next)
        {
            ValidationHelper.IsNotNull(previous);
            ValidationHelper.IsNotNull(next);
            if (previous.IsMissing)
            {
                throw new ArgumentException($"Invalid 'previous' sample {previous.Time}: sample cannot be missing");
            }
            if (next.IsMissing)
            {
                throw new ArgumentException($"Invalid 'next' sample {next.Time}: sample cannot be missing");
            }
            // The TimeValue overload also checks the time range and rejects empty values.
            var sample = LinearlyInterpolate(time, TimeValue<double>.Create(previous.Time, previous.Value), TimeValue<double>.Create(next.Time, next.Value));
            return InfluxDataSampleHelper.CreateRaw(sample.Time, sample.Value, true, default(DataSampleQuality));
        }

        public static TimeValue<double> LinearlyInterpolate(DateTime time, TimeValue<double> previous, TimeValue<double> next)
        {
            ValidationHelper.IsNotNull(previous);
            ValidationHelper.IsNotNull(next);
            // Endpoints are accepted, so time may equal previous.Time or next.Time.
            if (!(previous.Time <= time) || !(next.Time >= time))
            {
                throw new ArgumentException($"Invalid time range: expected 'previous < time < next' (time:'{time}', previous:'{previous.Time}', next:'{next.Time}')");
            }
            if (previous.IsEmpty)
            {
                throw new ArgumentException($"Invalid 'previous' sample {previous.Time}: sample cannot be empty");
            }
            if (next.IsEmpty)
            {
                throw new ArgumentException($"Invalid 'next' sample {next.Time}: sample cannot be empty");
            }
            // Both spans are in seconds, so their ratio is the fraction of the interval that has
            // elapsed.
            var base_delay = (next.Time - previous.Time).TotalSeconds;
            var delay = (time - previous.Time).TotalSeconds;
            // Example: previous (0 s, 10), next (10 s, 30), time 4 s gives (30 - 10) / 10 * 4 + 10
            // = 18.
            var value = (next.Value - previous.Value) / base_delay * delay + previous.Value;
            return TimeValue<double>.Create(time, value);
        }
    }
}
