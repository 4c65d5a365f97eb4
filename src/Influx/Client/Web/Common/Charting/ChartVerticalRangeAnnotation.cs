namespace FendaVia.Influx.Client
{
    using System;

    /// <summary>
    /// Start and End are stored as given and typed object. Their order is not checked. Color and
    /// Name stay null until assigned.
    /// </summary>
    public class ChartVerticalRangeAnnotation : ChartAnnotation
    {
        public ChartVerticalRangeAnnotation(DateTime start, DateTime end) : base()
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// Gets or sets the start.
        /// </summary>
        /// <value>
        /// The start.
        /// </value>
        public object Start { get; set; }
        /// <summary>
        /// Gets or sets the end.
        /// </summary>
        /// <value>
        /// The end.
        /// </value>
        public object End { get; set; }
        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        public string Color { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }
    }
}
