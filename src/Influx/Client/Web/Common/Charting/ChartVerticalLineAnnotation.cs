namespace FendaVia.Influx.Client
{
    using System;

    /// <summary>
    /// Value is typed object but is always set from a DateTime here. The line is 1 wide by default.
    /// Color and Name stay null until assigned.
    /// </summary>
    public class ChartVerticalLineAnnotation : ChartAnnotation
    {
        public ChartVerticalLineAnnotation(DateTime time) : base()
        {
            Value = time;
            Width = 1;
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public object Value { get; set; }
        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        public int Width { get; set; }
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
        /// <summary>
        /// Gets or sets the dash style.
        /// </summary>
        /// <value>
        /// The dash style.
        /// </value>
        public DashStyle DashStyle { get; set; }
    }
}
