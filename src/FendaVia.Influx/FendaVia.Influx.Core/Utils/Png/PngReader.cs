/*
 * Holds a box in color space: a byte minimum and maximum for each of the alpha, red, green and
 * blue channels, plus an Int32 Size.
 */
using System;

namespace FendaVia.Influx.Utils.Png;

public struct Box
{
    public byte AlphaMinimum;
    public byte AlphaMaximum;
    public byte RedMinimum;
    public byte RedMaximum;
    public byte GreenMinimum;
    public byte GreenMaximum;
    public byte BlueMinimum;
    public byte BlueMaximum;
    public Int32 Size;
}
