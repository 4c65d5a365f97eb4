namespace FendaVia.Influx
{
    /// <summary>
    /// Reduces the valid, present samples of a period to the last one.
    /// </summary>
    public class SingleDoubleValueResultDataSamplesLastValueAggregator : SingleDoubleValueResultDataSamplesAggregatorBase
    {
        protected override double Aggregate(double[] values) => values[values.Length - 1];
    }
}
