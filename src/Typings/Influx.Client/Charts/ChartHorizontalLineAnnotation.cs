/*
 * A horizontal line annotation at a value formatted for a quantity, with an optional name, color
 * and dash style.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Client
{
    public class ChartHorizontalLineAnnotation : ChartAnnotation
    {
        /// <summary>
        /// Stores the value through ClientFormattedDoubleValue.Create with the quantity and sets
        /// the width to 1.
        /// </summary>
        public ChartHorizontalLineAnnotation(double value, Quantity quantity)
        {
            Value = ClientFormattedDoubleValue.Create(value, quantity);
            Width = 1;
        }

        /// <summary>
        /// Runs the two-argument constructor first and then raises the width to 2, so labelled
        /// lines are drawn wider.
        /// </summary>
        public ChartHorizontalLineAnnotation(double value, string name, string color, Quantity quantity)
            : this(value, quantity)
        {
            Name = name;
            Color = color;
            Width = 2;
        }

        public ClientFormattedDoubleValue Value { get; private set; }

        public int Width { get; set; }

        public string Color { get; set; }

        public string Name { get; set; }

        public DashStyle? DashStyle { get; set; }
    }
}
