/*
 * Abstract base for colour scales, plus a lookup that picks a ColorScale by identifier and falls
 * back to the one identified as Rainbow.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0",  Name = "ColorScales")]
[LocalizableDisplayName(typeof(SystemResourcesUI), "ColorScales")]
public abstract class ColorScaleBase : InfluxEntity
{
    protected ColorScaleBase()
    {
    }
}

public static class ColorScaleExtensions
{
    public static ColorScale GetColorScaleOrRainbow(this IEnumerable<EntityBase> entities, string identifier)
    {
        var colorScales = entities.OfType<ColorScale>();
        if (!string.IsNullOrWhiteSpace(identifier))
        {
            // The match is case-insensitive. SingleOrDefault throws if two scales share the
            // identifier, and a miss falls through to the fallback.
            var result = colorScales.SingleOrDefault(e => e.ColorIdentifier.Equals(identifier, StringComparison.OrdinalIgnoreCase));
            if (result != null)
            {
                return result;
            }
        }
        // This match is exact and case-sensitive, and it returns null when no Rainbow scale
        // exists.
        return colorScales.SingleOrDefault(e => e.ColorIdentifier == "Rainbow");
    }
}
