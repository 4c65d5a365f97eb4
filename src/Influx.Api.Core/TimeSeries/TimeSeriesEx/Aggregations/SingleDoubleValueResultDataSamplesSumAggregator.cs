namespace FendaVia.Influx
{
    /// <summary>
    /// Reduces the valid, present samples of a period to their sum.
    /// </summary>
    public class SingleDoubleValueResultDataSamplesSumAggregator : SingleDoubleValueResultDataSamplesAggregatorBase
    {
        protected override double Aggregate(double[] values) => values.Sum();
    }
}
