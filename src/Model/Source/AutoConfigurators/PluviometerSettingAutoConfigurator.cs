using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.AutoConfigurators;

/// <summary>
/// PluviometerSetting auto configurator.
/// This implementation allows to fill the PluviometerSetting's necessary ColorScale if it is missing.
/// </summary>
public sealed class PluviometerSettingAutoConfigurator : IConfigurationVersionAutoConfigurator
{
    /// <summary>
    /// Configures the specified configuration version set.
    /// </summary>
    /// <param name="context">The context.</param>
    public void Configure(IAutoConfigurationVersionContext context)
    {
        // SingleOrDefault throws if more than one PluviometerSetting exists.
        var pluviometerSetting = context.Entities.OfType<PluviometerSetting>().SingleOrDefault();
        if (pluviometerSetting != null && pluviometerSetting.ColorScale == null)
        {
            // If no "Rainbow" scale exists (matched without regard to case), the setting keeps a
            // null scale and is not updated.
            var colorScale = context.Entities.OfType<ColorScale>().SingleOrDefault(e => e.ColorIdentifier.Equals("Rainbow", StringComparison.OrdinalIgnoreCase));
            if (colorScale != null)
            {
                pluviometerSetting.ColorScale = colorScale;
                context.UpdateEntity(pluviometerSetting);
            }
        }
    }
}
