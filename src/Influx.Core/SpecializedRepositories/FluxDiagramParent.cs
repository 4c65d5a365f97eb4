using System;
using System.Text.Json.Serialization;

namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    /// A hierarchy node a flux diagram is attached to (a flux diagram is shown for the nodes it is attached to).
    /// </summary>
    public class FluxDiagramParent
    {
        /// <summary>
        /// Gets or sets the id of the hierarchy node.
        /// </summary>
        [JsonPropertyName("id")]
        public Guid Id { get; set; }
    }
}
