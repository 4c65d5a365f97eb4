#region Using Directives

using FendaVia.Influx.Indicators;

#endregion

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    ///     Describes an instant indicator context.
    /// </summary>
    public interface IInstantIndicatorContext : IIndicatorContext
    {
        /// <summary>Gets the computer used to aggregate values obtained for each indicator.</summary>
        ISamplesComputer ResultsAggregationComputer { get; }
    }
}
