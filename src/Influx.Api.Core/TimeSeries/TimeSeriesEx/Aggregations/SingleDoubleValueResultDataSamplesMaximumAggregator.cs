namespace FendaVia.Influx
{
    /// <summary>
    /// Reduces the valid, present samples of a period to their maximum.
    /// </summary>
    public class SingleDoubleValueResultDataSamplesMaximumAggregator : SingleDoubleValueResultDataSamplesAggregatorBase
    {
        protected override double Aggregate(double[] values) => values.Max();
    }
}
