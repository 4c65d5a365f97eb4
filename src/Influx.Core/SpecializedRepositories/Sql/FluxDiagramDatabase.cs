/*
 * Plain record holding a diagram's GUID, name, description and two groups of settings stored as
 * strings.
 */
using System;

namespace FendaVia.Influx.SpecializedRepositories.Sql
{
    public class FluxDiagramDatabase
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
        
        public string Description { get; set; }

        public string HierarchyParentsSettings { get; set; }

        public string DiagramSettings { get; set; }
    }
}
