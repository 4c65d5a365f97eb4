using System.Text.Json.Serialization;

namespace FendaVia.Influx.DataServices
{
    /// <summary>
    /// A hierarchy node a synoptic is attached to (an element of the "parents" field of the synoptic's JSON file).
    /// </summary>
    public sealed class SynopticHierarchy
    {
        /// <summary>
        /// Gets or sets the id of the hierarchy node.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; }
    }
}
