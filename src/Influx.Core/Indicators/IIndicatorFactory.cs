using System;
using FendaVia.Influx.Indicators;
using FendaVia.Em2s;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    ///     Factory that manage the creation of indicator corresponding to a given computer.
    /// </summary>
    public interface IIndicatorFactory
    {
        /// <summary>
        ///     Apply a filter logic on indicators managed by indicator manager.
        /// </summary>
        /// <param name="indicatorManager">The indicator manager.</param>
        /// <param name="serviceProvider">The service provider.</param>
        void Build(IIndicatorManager indicatorManager, FendaVia.Em2s.IServiceProvider serviceProvider);
    }
}
