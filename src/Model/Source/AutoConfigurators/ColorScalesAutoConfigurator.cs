using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.AutoConfigurators;

/// <summary>
/// ColorScales auto configurator class.
/// This implementation imports the duration color scale.
/// </summary>
internal class ColorScalesAutoConfigurator : IConfigurationVersionAutoConfigurator
{
    /// <summary>
    /// Matched without regard to case, so an existing "duration" scale counts as present.
    /// </summary>
    public static readonly string DurationColorScaleIdentifier = "Duration";

    /// <summary>
    /// Configures the specified configuration version set.
    /// </summary>
    /// <param name="context">The context.</param>
    public void Configure(IAutoConfigurationVersionContext context)
    {
        ImportDurationColorScale(context);
    }

    /// <summary>
    /// Import the duration color scale
    /// </summary>
    /// <param name="context">The context.</param>
    private void ImportDurationColorScale(IAutoConfigurationVersionContext context)
    {
        // SingleOrDefault throws if two scales share this identifier when case is ignored.
        var durationColorScale = context.Entities.OfType<ColorScale>().SingleOrDefault(e => e.ColorIdentifier.Equals(DurationColorScaleIdentifier, StringComparison.OrdinalIgnoreCase));
        if (durationColorScale == null)
        {
            // Created only when absent, so an existing, possibly edited, scale is never replaced.
            var colorScale = new ColorScale()
            {
                Name = "DurationColorScale",
                ColorIdentifier = DurationColorScaleIdentifier
            };
            colorScale.Values.Add(new ColorScaleValue(0, 255, 40, 167, 69)); // Green
            colorScale.Values.Add(new ColorScaleValue(24, 255, 255, 165, 0)); // Orange
            colorScale.Values.Add(new ColorScaleValue(144, 255, 255, 0, 0)); // Red
            context.AddEntity(colorScale);
        }
    }
}
