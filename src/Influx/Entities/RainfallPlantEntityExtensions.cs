/*
 * Adds a rain-intensity series to the detail charts of level meters, piezometers, pumping
 * stations, retention tanks, sewer overflows and treatment plants, taken from the entity's first
 * RainArea ancestor in the default hierarchy. Entities of any other type are left unchanged.
 */
using FendaVia.Em2s.Core.Common;
using FendaVia.Influx.Client;
using FendaVia.Influx.Hierarchies;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Extension pour les installation liés à une zone de pluie.
    /// </summary>
    public class RainfallPlantEntityExtensions : IClientEntityDetailsContent, IClientEntityComposer
    {
        /// <inheritdoc />
        public void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
        {
            // IsAssignableFrom also matches subclasses of the listed types, so derived entities
            // get rain too.
            if (new List<Type> { typeof(LevelMeter), typeof(PiezoMeter), typeof(PumpingStationOld), typeof(PumpingStation), typeof(RetentionTank), typeof(SewerOverflowBase), typeof(WasteWaterTreatmentPlant)}
                    .Any(t => t.IsAssignableFrom(context.Entity.GetType())))
            {
                var rainArea = context.HierarchyService.GetFirstAncestorUsingDefaultHierarchy<RainArea>(context.Entity);

                // Pumping stations get rain on the second widget of the first section's stack
                // panel instead of the main chart, so these casts depend on that section layout.
                if (context.Entity is PumpingStation)
                {
                    ((Chart)((StackPanel)details.Sections[0].Content).Widgets[1].WidgetConfiguration)
                        .AddRainInSecondaryAxis(rainArea, RainIndicatorPeriod.Intensity);
                }
                else if (context.Entity.GetType() == typeof(WasteWaterTreatmentPlant))
                {
                    // This is an exact type match, so a subclass of WasteWaterTreatmentPlant goes
                    // to the secondary-axis branch instead of the top group.
                    details.MainChart.AddRainInTopGroup(rainArea, RainIndicatorPeriod.Intensity);  
                }
                else
                {
                    details.MainChart.AddRainInSecondaryAxis(rainArea, RainIndicatorPeriod.Intensity);                       
                }
            }
        }
    }
}
