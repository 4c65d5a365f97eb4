// Stand-in for the Em2s platform's web API sample aggregators (placed in ...Web.API.Abstractions.TimeSeries: a namespace
// ...Abstractions.DataSource would hide the DataSource class from the hierarchy web API stand-in):
// reduce the samples of a period to one double (average, minimum, maximum, sum, last value), chosen by a key
// (any enum the caller uses) from a factory.
using FendaVia.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application.Web.API.Abstractions.TimeSeries
{
    /// <summary>The single value an aggregator computed, and from how many samples.</summary>
    public readonly record struct SingleDoubleValueResult(double Value, int DataSampleCount)
    {
        public bool HasValue => DataSampleCount > 0;
    }

    /// <summary>Reduces the samples of a period to one value.</summary>
    public interface ISingleDoubleValueResultDataSamplesAggregator
    {
        /// <summary>The value returned when no valid sample is given.</summary>
        double DefaultAggregatedValue { get; set; }

        /// <summary>Records the period the samples are read over and returns it (the period is read as given).</summary>
        TInterval SetAndAdaptPeriod<TInterval>(TInterval interval);

        SingleDoubleValueResult Aggregate(IEnumerable<DataSample<double>> dataSamples);
    }

    /// <summary>Base of the aggregators: keeps the valid present samples, in time order.</summary>
    public abstract class SingleDoubleValueResultDataSamplesAggregatorBase : ISingleDoubleValueResultDataSamplesAggregator
    {
        public double DefaultAggregatedValue { get; set; }

        /// <summary>The period last given to <see cref="SetAndAdaptPeriod{TInterval}"/>.</summary>
        public object Period { get; private set; }

        public TInterval SetAndAdaptPeriod<TInterval>(TInterval interval)
        {
            Period = interval;
            return interval;
        }

        public SingleDoubleValueResult Aggregate(IEnumerable<DataSample<double>> dataSamples)
        {
            var values = (dataSamples ?? Enumerable.Empty<DataSample<double>>())
                .Where(s => s != null && !s.IsMissing && s.IsValid)
                .OrderBy(s => s.Time)
                .Select(s => s.Value)
                .ToList();
            return values.Count == 0
                ? new SingleDoubleValueResult(DefaultAggregatedValue, 0)
                : new SingleDoubleValueResult(Compute(values), values.Count);
        }

        protected abstract double Compute(IReadOnlyList<double> values);
    }

    public sealed class SingleDoubleValueResultDataSamplesAverageAggregator : SingleDoubleValueResultDataSamplesAggregatorBase
    {
        protected override double Compute(IReadOnlyList<double> values) => values.Average();
    }

    public sealed class SingleDoubleValueResultDataSamplesMinimumAggregator : SingleDoubleValueResultDataSamplesAggregatorBase
    {
        protected override double Compute(IReadOnlyList<double> values) => values.Min();
    }

    public sealed class SingleDoubleValueResultDataSamplesMaximumAggregator : SingleDoubleValueResultDataSamplesAggregatorBase
    {
        protected override double Compute(IReadOnlyList<double> values) => values.Max();
    }

    public sealed class SingleDoubleValueResultDataSamplesSumAggregator : SingleDoubleValueResultDataSamplesAggregatorBase
    {
        protected override double Compute(IReadOnlyList<double> values) => values.Sum();
    }

    public sealed class SingleDoubleValueResultDataSamplesLastValueAggregator : SingleDoubleValueResultDataSamplesAggregatorBase
    {
        protected override double Compute(IReadOnlyList<double> values) => values[values.Count - 1];
    }

    /// <summary>Creates the aggregator registered for a key.</summary>
    public sealed class SingleDoubleValueResultDataSamplesAggregatorFactory
    {
        private readonly Dictionary<Enum, Func<ISingleDoubleValueResultDataSamplesAggregator>> aggregators = new Dictionary<Enum, Func<ISingleDoubleValueResultDataSamplesAggregator>>();

        public SingleDoubleValueResultDataSamplesAggregatorFactory(double defaultAggregatedValue = 0.0)
        {
            DefaultAggregatedValue = defaultAggregatedValue;
        }

        public double DefaultAggregatedValue { get; }

        public SingleDoubleValueResultDataSamplesAggregatorFactory RegisterAggregator<TAggregator>(Enum key)
            where TAggregator : ISingleDoubleValueResultDataSamplesAggregator, new()
        {
            ArgumentNullException.ThrowIfNull(key);
            aggregators[key] = () => new TAggregator { DefaultAggregatedValue = DefaultAggregatedValue };
            return this;
        }

        /// <summary>A new aggregator for the key; throws when none is registered for it.</summary>
        public ISingleDoubleValueResultDataSamplesAggregator GetAggregator(Enum key)
        {
            ArgumentNullException.ThrowIfNull(key);
            return aggregators.TryGetValue(key, out var create)
                ? create()
                : throw new NotSupportedException($"No aggregator is registered for '{key}'.");
        }
    }
}
