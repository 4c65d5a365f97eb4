using System.Collections.Generic;
using System.Threading.Tasks;
using FendaVia.Influx.Client;
using FendaVia.Influx.Indicators;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Services;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    ///     Represents a method capable of computing "instant" indicators result.
    /// </summary>
    /// <param name="instance">The instance on which the method will be invoked.</param>
    /// <param name="context">The context of the computation.</param>
    /// <returns>The data samples result.</returns>
    public delegate Task<IEnumerable<DoubleNamedValue>> IndicatorInstantComputeContextDelegate(object instance, IIndicatorComputeContext context);

    /// <summary>
    ///     Represents a method capable of computing a "periodic" indicator result (associated with a time period).
    /// </summary>
    /// <param name="instance">The instance on which the method will be invoked.</param>
    /// <param name="context">The context of the computation.</param>
    /// <returns>The data samples result.</returns>
    public delegate Task<IEnumerable<DataSample<double>>> IndicatorPeriodicComputeContextDelegate(object instance, IIndicatorComputeContext context);

    /// <summary>
    ///     Represents a method capable of computing a "table" indicator result (associated with a table index).
    /// </summary>
    /// <param name="instance">The instance on which the method will be invoked.</param>
    /// <param name="context">The context of the computation.</param>
    /// <returns>The data samples result.</returns>
    public delegate Task<TableValues> IndicatorTableComputeContextDelegate(object instance, IIndicatorComputeContext context);
}
