namespace FendaVia.Influx.Events
{
    /// <summary>
    /// A value with the weight it has in a weighted mean (e.g. an event's quantification weighted by its duration).
    /// </summary>
    public interface IWeightedValue<out TValue>
    {
        TValue Value { get; }

        double Weight { get; }
    }
}
