/*
 * Aggregates double samples into one nullable double, exposing a default value and a Period that
 * SetAndAdaptPeriod sets from an interval.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx
{
    public interface ISingleDoubleValueResultDataSamplesAggregator
    {
        double? DefaultValue { get; }

        InfluxPeriodInterval Period { get; }

        double? Aggregate(DataSample<double>[] data);

        InfluxPeriodInterval SetAndAdaptPeriod(InfluxPeriodInterval interval);
    }
}
