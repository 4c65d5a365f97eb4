using System;
using System.Collections.Generic;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.DataServices
{
    /// <summary>
    /// A flux diagram as the client sees it.
    /// </summary>
    public class FluxDiagramItem
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public IEnumerable<FluxDiagramParent> Parents { get; set; }

        public Diagram Diagram { get; set; }
    }
}
