/*
 * Holds synoptic data for JSON exchange: content paired with its parent hierarchies, and a width
 * and height size, with lowercase JSON names set by attributes.
 */
using System.Text.Json.Serialization;

namespace FendaVia.Influx.DataServices
{
    public sealed class SynopticModel
    {
        [JsonPropertyName("content")]
        public SynopticContent Content { get; set; }

        [JsonPropertyName("parents")]
        public IEnumerable<SynopticHierarchy> Parents { get; set; }
    }


    public sealed class SynopticSize
    {
        [JsonPropertyName("width")]
        public uint Width { get; set; }

        [JsonPropertyName("height")]
        public uint Height { get; set; }
    }
}
