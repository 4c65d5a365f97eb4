using System;
using System.Linq;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx
{
    /// <summary>
    /// Base of the aggregators that reduce the valid, present samples of a period to one value; the default value
    /// when the period has none.
    /// </summary>
    public abstract class SingleDoubleValueResultDataSamplesAggregatorBase : ISingleDoubleValueResultDataSamplesAggregator
    {
        public double? DefaultValue { get; internal set; }

        public InfluxPeriodInterval Period { get; private set; }

        public double? Aggregate(DataSample<double>[] data)
        {
            var values = (data ?? Array.Empty<DataSample<double>>())
                .Where(d => d != null && !d.IsMissing && d.IsValid)
                .OrderBy(d => d.Time)
                .ToArray();
            return values.Length == 0 ? DefaultValue : Aggregate(values.Select(d => d.Value).ToArray());
        }

        public virtual InfluxPeriodInterval SetAndAdaptPeriod(InfluxPeriodInterval interval)
        {
            Period = interval;
            return Period;
        }

        /// <summary>
        /// Reduces the values (in time order, at least one) to one.
        /// </summary>
        protected abstract double Aggregate(double[] values);
    }
}
