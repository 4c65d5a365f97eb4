/*
 * Size and fill options of a widget; System.Text.Json skips the size enum and writes its name
 * through Size, which defaults to "Medium".
 */
using System.Text.Json.Serialization;

namespace FendaVia.Influx.Client
{
    public class WidgetDisplayConfiguration
    {
        public bool Fill { get; set; } = false;

        public string Size
        {
            get
            {
                return this.WidgetSize.ToString();
            }
        }

        [JsonIgnore]
        public WidgetDisplayConfigurationSize WidgetSize { get; set; } = WidgetDisplayConfigurationSize.Medium;
    }
}
