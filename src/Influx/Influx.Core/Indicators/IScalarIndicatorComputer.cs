using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Influx.Indicators;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    ///     Represents a class responsible for the computation of a set <see cref="DataSample{T}" />s for an indicator result.
    /// </summary>
    public interface IScalarIndicatorComputer
    {
        /// <summary>
        ///     Computes a collection of <see cref="DataSample{T}" />s for an indicator result.
        /// </summary>
        /// <param name="context">The context of the computation.</param>
        /// <returns>The collection of data sample describing the computed indicator result.</returns>
        Task<IEnumerable<DataSample<double>>> ComputeAsync(
            IScalarIndicatorContext context,
            CancellationToken cancellationToken = default(CancellationToken));
    }
}
