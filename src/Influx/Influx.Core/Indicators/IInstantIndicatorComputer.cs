using System.Threading;
using System.Threading.Tasks;
using FendaVia.Influx.Indicators;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    ///     Represents a class responsible for the computation of a single "instant" indicator result.
    /// </summary>
    public interface IInstantIndicatorComputer
    {
        /// <summary>
        ///     Computes an indicator result.
        /// </summary>
        /// <param name="context">The context of the computation.</param>
        /// <returns>The computed indicator result.</returns>
        Task<DataSample<double>> ComputeAsync(IInstantIndicatorContext context, 
                                              CancellationToken cancellationToken = default(CancellationToken));
    }
}
