/*
 * Pairs a double value with a ColorValue, both marked for data-contract serialization and
 * configuration persistence.
 */
using System.Drawing;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(SystemResources), "ColorScaleValue")]
public class ColorScaleValue
{
    public ColorScaleValue()
    {
        // Color is never null after construction, so the ARGB constructor can set Color.Color
        // directly.
        Color = new ColorValue();
    }

    public ColorScaleValue(double value, byte a, byte r, byte g, byte b) : this()
    {
        Value = value;
        // The bytes are stored through ColorValue.Color, which packs them into its integer Value.
        Color.Color = System.Drawing.Color.FromArgb(a, r, g, b);
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResources), "Value")]
    public double Value { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResources), "Color")]
    public ColorValue Color { get; set; }
}
