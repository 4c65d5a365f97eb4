using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace FendaVia.Influx.DataServices
{
    /// <summary>
    /// Content of a synoptic: its name, description, drawing size, background colour and drawn items
    /// (the "content" field of the synoptic's JSON file).
    /// </summary>
    public sealed class SynopticContent
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonPropertyName("size")]
        public SynopticSize Size { get; set; }

        [JsonPropertyName("backgroundColor")]
        public string BackgroundColor { get; set; }

        [JsonPropertyName("items")]
        public IEnumerable<object> Items { get; set; }
    }
}
