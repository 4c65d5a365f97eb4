namespace FendaVia.Influx
{
    /// <summary>
    /// Reduces the valid, present samples of a period to their average.
    /// </summary>
    public class SingleDoubleValueResultDataSamplesAverageAggregator : SingleDoubleValueResultDataSamplesAggregatorBase
    {
        protected override double Aggregate(double[] values) => values.Average();
    }
}
