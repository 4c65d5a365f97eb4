/*
 * A horizontal band annotation whose two bounds are formatted for a quantity, with an optional
 * name and color.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Client
{
    public class ChartHorizontalRangeAnnotation : ChartAnnotation
    {
        /// <summary>
        /// Each bound may be null and is passed to ClientFormattedDoubleValue.Create as is.
        /// ChartGroupExtensions uses a null bound for the open side of not-between bands.
        /// </summary>
        public ChartHorizontalRangeAnnotation(double? start, double? end, Quantity quantity)
        {
            Start = ClientFormattedDoubleValue.Create(start, quantity);
            End = ClientFormattedDoubleValue.Create(end, quantity);
        }

        /// <summary>
        /// Sets the name and color after the bounds have been built by the three-argument
        /// constructor.
        /// </summary>
        public ChartHorizontalRangeAnnotation(double? start, double? end, string name, string color, Quantity quantity)
            : this(start, end, quantity)
        {
            Name = name;
            Color = color;
        }

        public ClientFormattedDoubleValue Start { get; private set; }
        public ClientFormattedDoubleValue End { get; private set; }
        public string Color { get; set; }

        public string Name { get; set; }
    }
}
