/*
 * Pairs a color scale label with its color as an HTML color string from ColorTranslator.ToHtml.
 * That method gives a color name when the color is a known named color and a #RRGGBB code
 * otherwise.
 */
namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s.TimeSeries;

    public class ColorScaleLabelValue
    {
        public ColorScaleLabelValue()
        {
        }

        public ColorScaleLabelValue(string value, ColorValue color)
            : this()
        {
            this.Value = value;
            this.Color = System.Drawing.ColorTranslator.ToHtml(color.Color);
        }

        public string Value { get; set; }

        public string Color { get; set; }
    }
}
