namespace FendaVia.Influx.Indicators
{
    /// <summary>
    ///     Describes a scalar indicator context: the samples of the time series are aggregated at each instant, then
    ///     each series' results are aggregated in time (see <see cref="IIndicatorContext"/>).
    /// </summary>
    public interface IScalarIndicatorContext : IIndicatorContext
    {
    }
}
