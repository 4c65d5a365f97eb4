/*
 * Supplies a built-in Rainbow color scale and adds it to a configuration that has no color scale
 * with the same identifier.
 */
using System.Linq;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Configuration.Providers
{
    public class ConfigurationStandardColorsAutoConfigurator : IConfigurationVersionAutoConfigurator
    {
        public static ColorScale GetRainbowColorScaleDefinition()
        {
            // Each call builds a new instance with nine values, whose first argument runs from 0
            // to 1 in steps of 0.125.
            return new ColorScale()
            {
                Name = "Rainbow",
                ColorIdentifier = "Rainbow",
                Values =
                {
                    new ColorScaleValue(0, 255, 0, 0, 127),
                    new ColorScaleValue(0.125, 255, 0, 0 ,255),
                    new ColorScaleValue(0.25, 255, 0, 255, 255),
                    new ColorScaleValue(0.375, 255, 0, 255, 0),
                    new ColorScaleValue(0.5, 255, 127, 255, 0),
                    new ColorScaleValue(0.625, 255, 255, 255, 0),
                    new ColorScaleValue(0.75, 255, 255, 127, 0),
                    new ColorScaleValue(0.875, 255, 255, 0, 0),
                    new ColorScaleValue(1, 255, 127, 0, 0)
                }
            };
        }

        public void Configure(IAutoConfigurationVersionContext context)
        {
            var existingStandardColorsScales = context.Entities.OfType<ColorScale>().ToList();

            ColorScale rainbowColor = GetRainbowColorScaleDefinition();
            // Matching is by ColorIdentifier, not Name. An existing scale with that identifier is
            // kept as it is, even if its values differ from these.
            if (!existingStandardColorsScales.Any(c => c.ColorIdentifier == rainbowColor.ColorIdentifier))
            {
                context.AddEntity(rainbowColor);
            }
        }
    }
}
