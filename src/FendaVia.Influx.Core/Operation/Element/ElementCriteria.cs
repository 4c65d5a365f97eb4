/*
 * Filter values for looking up elements. Areas is created here and can only be read, so callers
 * add polygons to that one non-null collection instead of replacing it.
 */
using System.Collections.ObjectModel;
using FendaVia.Influx.Spatial;

namespace FendaVia.Influx.Operation
{
    public class ElementCriteria
    {
        public ElementCriteria()
        {
            Areas = new Collection<Polygon>();
        }

        public string ExternalId { get; set; }

        public ElementType? ElementType { get; set; }

        public Collection<Polygon> Areas { get; private set; }

        public bool? Last { get; set; }
    }
}
