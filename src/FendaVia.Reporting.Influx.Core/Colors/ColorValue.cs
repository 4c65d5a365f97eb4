/*
 * Stores a colour as a Win32 integer and exposes it as a System.Drawing.Color, converting on every
 * access.
 */
using System.Drawing;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(SystemResources), "ColorValue")]
public class ColorValue
{
    public ColorValue()
    {
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResources), "Value")]
    public int Value
    {
        get;
        set;
    }

    public Color Color
    {
        get
        {
            return ColorTranslator.FromWin32(this.Value);
        }
        set
        {
            // ToWin32 keeps only red, green and blue, so alpha is dropped and reading back gives
            // an opaque colour.
            this.Value = ColorTranslator.ToWin32(value);
        }
    }
}
