namespace FendaVia.Influx
{
    /// <summary>
    /// Reduces the valid, present samples of a period to their minimum.
    /// </summary>
    public class SingleDoubleValueResultDataSamplesMinimumAggregator : SingleDoubleValueResultDataSamplesAggregatorBase
    {
        protected override double Aggregate(double[] values) => values.Min();
    }
}
