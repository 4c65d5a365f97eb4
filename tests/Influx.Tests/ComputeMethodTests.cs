using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;
using Xunit;

namespace FendaVia.Influx.Tests
{
    public class ComputeMethodTests
    {
        private static readonly DateTime Time = new DateTime(2026, 12, 1, 6, 0, 0, DateTimeKind.Utc);

        private static DataSample<double> AggregateKeys(InstantAggregationFunction function, params string[] keys)
        {
            var table = new KeyValueTableTimeSeries();
            var method = new KeyValueTableInstantAggregationComputeMethod { InputTimeSeries = table, AggregateType = function };
            keys.ToList().ForEach(method.KeysToAggregate.Add);
            TableField field = table.CreateTableField();
            field.AddRow("A", 1.0);
            field.AddRow("B", 10.0);
            field.AddRow("C", 2.5);
            var inputs = new TimeSeriesInputsDataSamples();
            inputs.Set(table, new DataSample[] { InfluxDataSampleHelper.CreateRaw(Time, field) });
            return method.Compute(inputs, Time, null);
        }

        [Fact]
        public void KeyValueAggregationCombinesOnlyTheChosenKeys()
        {
            Assert.Equal(3.5, AggregateKeys(InstantAggregationFunction.Sum, "A", "C").Value);
            Assert.Equal(10.0, AggregateKeys(InstantAggregationFunction.Max, "A", "B", "Unknown").Value);
            Assert.True(AggregateKeys(InstantAggregationFunction.Avg, "Unknown").IsMissing);
        }
    }
}
