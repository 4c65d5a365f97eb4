/*
 * Declares the layout of the GUI settings form as one fluent chain. The chain opens named groups,
 * shows the chosen settings inside each, closes each group and then hides one setting. The builder
 * that is passed in is configured and returned, so callers can keep chaining on the result.
 */
using FendaVia.Influx.Configuration;
using Lordetro.Em2s.Configuration.Services;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.Entities;

[ExcludeFromCodeCoverage]
public static class GuiSettingsFormMetadataExtensions
{
    public static FormMetadataBuilder<GuiSettings> ConfigureGuiSettingsFormMetadata(this FormMetadataBuilder<GuiSettings> builder)
    {
        // Each Show belongs to the nearest BeginGroup before it, so moving a Show past an EndGroup
        // moves that setting into another group. Every group gets the same second argument, true.
        // The final Hide sits outside any group.
        return builder
            .BeginGroup(EntitiesResources.Login, true)
                .Show(e => e.AllowGuestLogin)
            .EndGroup()
            .BeginGroup(EntitiesResources.TimeService, true)
                .Show(e => e.NavigationFutureMaximumOffset)
                .Show(e => e.TimeSliderSmallChange)
                .Show(e => e.TimeSliderLargeChange)
                .Show(e => e.TimeSliderHugeChange)
            .EndGroup()
            .BeginGroup(EntitiesResources.GraphicsDefaultValues, true)
                .Show(e => e.DefaultForecast)
                .Show(e => e.DisplayCurrentValueInLegend)
                .Show(e => e.RainfallIntensityChartMaximum)
                .Show(e => e.HourlyRainfallAccumulationChartMaximum)
                .Show(e => e.DailyRainfallAccumulationChartMaximum)
            .EndGroup()
            .BeginGroup(EntitiesResources.Gate, true)
                .Show(e => e.DisplayAsClosingPercentage)
                .Show(e => e.OperatingModeColorScale)
                .Show(e => e.DisplayPositionDataOnValveScheme)
            .EndGroup()
            .Hide(e => e.MaximumPeriodOfSimulation);
    }
}
