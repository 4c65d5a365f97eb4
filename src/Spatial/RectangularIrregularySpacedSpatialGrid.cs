/*
 * Rectangular grid that stores each column width and row height separately and persists them, so
 * cells may differ in size; the base class builds the cells from these lists.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Spatial
{
    [LocalizableDisplayName(typeof(SpatialResources), "RectangularIrregularySpacedSpatialGrid")]

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class RectangularIrregularySpacedSpatialGrid : RectangularSpatialGrid
    {
        /// <summary>
        /// Both lists start empty, so a new grid returns empty arrays instead of failing on null.
        /// </summary>
        public RectangularIrregularySpacedSpatialGrid()
        {
            this.HorizontalIncrements = new Collection<Double>();
            this.VerticalIncrements = new Collection<Double>();
        }

        /// <summary>
        /// Gets or sets the horizontal increments.
        /// </summary>
        /// <value>
        /// The horizontal increments.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SpatialResources), "HorizontalIncrements")]
        public Collection<Double> HorizontalIncrements { get; set; }

        /// <summary>
        /// Gets or sets the vertical increments.
        /// </summary>
        /// <value>
        /// The vertical incrememnts.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SpatialResources), "VerticalIncrements")]
        public Collection<Double> VerticalIncrements { get; set; }

        /// <summary>
        /// Returns a copy; cell building indexes it by column, so it needs at least Columns
        /// entries, and any extra entries are ignored.
        /// </summary>
        public override double[] GetHorizontalIncrements()
        {
            return this.HorizontalIncrements.ToArray();
        }

        /// <summary>
        /// Likewise indexed by row, so it needs at least Rows entries.
        /// </summary>
        public override double[] GetVerticalIncrements()
        {
            return this.VerticalIncrements.ToArray();
        }
    }
}
