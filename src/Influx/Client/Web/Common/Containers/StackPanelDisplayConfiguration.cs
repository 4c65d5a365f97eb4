/*
 * Display options for a stack panel; System.Text.Json skips the enum and writes its name through
 * Direction, which defaults to "Vertical".
 */
namespace FendaVia.Influx.Client
{
    using System.Text.Json.Serialization;

    public class StackPanelDisplayConfiguration
    {
        public bool HasScroll { get; set; }

        public string Direction
        {
            get
            {
                return this.DirectionConfiguration.ToString();
            }
        }

        [JsonIgnore]
        public StackPanelDisplayConfigurationDirection DirectionConfiguration { get; set; } = StackPanelDisplayConfigurationDirection.Vertical;
    }
}
