using System.Collections.Generic;

namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    /// What the repository stores (as JSON) of a flux diagram besides its name and description: its parents, its
    /// content and its background.
    /// </summary>
    public class FluxDiagramConfiguration
    {
        public IEnumerable<FluxDiagramParent> Parents { get; set; }

        public string Content { get; set; }

        public BackgroundStorage Background { get; set; }
    }
}
