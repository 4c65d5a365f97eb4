/*
 * One band of a color legend: a minimum, an optional maximum, and a color stored as an HTML-style
 * string.
 */
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Spatial;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
public class RasterImageScaleValue
{
    public RasterImageScaleValue(double minimum, double? maximum, Color color)
    {
        Minimum = minimum;
        Maximum = maximum;
        // Alpha is dropped and each channel becomes two lowercase hex digits, so ARGB (200, 255,
        // 128, 0) yields "#ff8000".
        Color = StringHelper.FormatInvariantCulture("#{0}{1}{2}", color.R.ToString("x2", CultureInfo.InvariantCulture), color.G.ToString("x2", CultureInfo.InvariantCulture), color.B.ToString("x2", CultureInfo.InvariantCulture));
    }

    public RasterImageScaleValue(double minimum, double? maximum, string htmlColor)
    {
        Minimum = minimum;
        Maximum = maximum;
        Color = htmlColor;
    }

    [DataMember]
    public double Minimum { get; set; }

    [DataMember]
    public double? Maximum { get; set; }

    [DataMember]
    public string Color { get; set; }
}
