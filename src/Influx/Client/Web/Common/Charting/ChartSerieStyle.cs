namespace FendaVia.Influx.Client
{
    /// <summary>
    /// All members start as null. The ChartSeriesExtensions setters write into this style, and
    /// SetOpacity called with null leaves Opacity as it was.
    /// </summary>
    public class ChartSerieStyle
    {
        /// <summary>
        /// Gets or sets the type of the style.
        /// </summary>
        /// <value>
        /// The type of the style.
        /// </value>
        public ChartSerieType? SeriesType { get; set; }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        public string Color { get; set; }

        /// <summary>
        /// Gets or sets the opacity.
        /// </summary>
        /// <value>
        /// The opacity.
        /// </value>
        public double? Opacity { get; set; }

        public double? LineWidth { get; set; }

        public DashStyle? DashStyle { get; set; }
    }
}
