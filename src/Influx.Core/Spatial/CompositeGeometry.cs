/*
 * Groups several geometries into one by copying the given sequence into a read-only array after
 * ValidationHelper checks its items. The center is derived by passing each item's own center to
 * GeometryHelper.Center.
 */
using System.Linq;
using System.Collections.ObjectModel;
using FendaVia.Em2s;
using System.Collections.Generic;
using FendaVia.Shapefile;

namespace FendaVia.Influx.Spatial
{
    public sealed class CompositeGeometry : IGeometry
    {
        private readonly ReadOnlyCollection<IGeometry> items;

        public CompositeGeometry(IEnumerable<IGeometry> items)
        {
            ValidationHelper.AllItemsAreNotNull(items, "items");

            // ToArray takes a snapshot, so later changes to the source sequence do not reach
            // Items.
            this.items = new ReadOnlyCollection<IGeometry>(items.ToArray());
        }

        public ReadOnlyCollection<IGeometry> Items
        {
            get { return this.items; }
        }

        public Location Center
        {
            get { return GeometryHelper.Center(this.items.Select(item => item.Center)); }
        }
    }
}
