using FendaVia.Em2s;

namespace FendaVia.Influx.Client.UIElements.Entities
{
    /// <summary>
    /// Widget indicator property
    /// </summary>
    public class IndicatorWidgetProperty
    {
        /// <summary>
        /// Indicator name
        /// </summary>
        /// <value>The name</value>
        public string IndicatorName { get; set; }

        /// <summary>
        /// Chart data style type
        /// </summary>
        /// <value>
        /// The chart data style type
        /// </value>
        public string ChartDataStyleType { get; set; }

        /// <summary>
        /// Color
        /// </summary>
        /// <value>The color.</value>
        public string Color { get; set; }

        /// <summary>
        /// Creates a IndicatorWidgetProperty instance
        /// </summary>
        /// <param name="indicatorName">The indicator name</param>
        /// <param name="color">The color hexadecimal representation</param>
        /// <param name="styleName">The chart data style type</param>
        /// <returns>A IndicatorWidgetProperty instance</returns>
        public static IndicatorWidgetProperty Create(string indicatorName, string? color = null, string? styleName = null)
        {
            // Only the name is required. Color and style may remain null.
            ValidationHelper.IsNotNull(indicatorName);

            // The color is stored as given, with no check that it is hexadecimal.
            return new IndicatorWidgetProperty { IndicatorName = indicatorName, Color = color, ChartDataStyleType = styleName };
        }

        /// <summary>
        /// Creates a IndicatorWidgetProperty instance
        /// </summary>
        /// <param name="indicatorName">The indicator name</param>
        /// <param name="chartDataStyleType">The chart data style type</param>
        /// <returns>A IndicatorWidgetProperty instance</returns>
        public static IndicatorWidgetProperty Create(string indicatorName, ChartDataStyleType chartDataStyleType)
        {
            ValidationHelper.IsNotNull(indicatorName);

            // The enum is stored by member name, so renaming a member changes the stored text.
            return new IndicatorWidgetProperty { IndicatorName = indicatorName, ChartDataStyleType = chartDataStyleType.ToString() };
        }
    }
}
