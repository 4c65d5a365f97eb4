/*
 * Creates a gate widget from the section's context, sets it as the section content, and returns it
 * for further setup.
 */
using FendaVia.Influx.Client;
using FendaVia.Influx.Entities.Plant.Widgets;

namespace FendaVia.Influx.Entities
{
    public static class UIElementContentExtensions
    {
        public static GateWidget CreateGateWidget(this IUIElementContent section)
        {
            var gate = new GateWidget(section.Context);
            section.Content = gate;
            return gate;
        }
    }
}
