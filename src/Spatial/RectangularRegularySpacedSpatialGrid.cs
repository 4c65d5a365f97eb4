/*
 * Rectangular grid where every column has the same width and every row the same height; it expands
 * these two persisted values into the per-column and per-row arrays that the base class uses to
 * build cells.
 */
using System;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Spatial
{
    [LocalizableDisplayName(typeof(SpatialResources), "RectangularRegularySpacedSpatialGrid")]
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class RectangularRegularySpacedSpatialGrid : RectangularSpatialGrid
    {
        /// <summary>
        /// Defaults of 1.0 give unit-sized cells until configuration sets real increments.
        /// </summary>
        public RectangularRegularySpacedSpatialGrid()
        {
            this.HorizontalIncrement = 1.0;
            this.VerticalIncrement = 1.0;
        }

        /// <summary>
        /// Gets or sets the horizontal increment.
        /// </summary>
        /// <value>
        /// The horizontal increment.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SpatialResources), "HorizontalIncrement")]
        [PositiveValue(false)]
        public Double HorizontalIncrement { get; set; }

        /// <summary>
        /// Gets or sets the vertical increment.
        /// </summary>
        /// <value>
        /// The vertical increment.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SpatialResources), "VerticalIncrement")]
        [PositiveValue(false)]
        public Double VerticalIncrement { get; set; }

        /// <summary>
        /// Yields exactly Columns entries, all equal: Columns 3 with an increment of 0.5 gives
        /// [0.5, 0.5, 0.5], and Columns 0 gives an empty array.
        /// </summary>
        public override double[] GetHorizontalIncrements()
        {
            var increments = new Double[this.Columns];
            for (var index = 0; index < increments.Length; index++) {
                increments[index] = HorizontalIncrement;
            }

            return increments;
        }

        /// <summary>
        /// Same expansion by Rows, so cell building always finds one increment per row.
        /// </summary>
        public override double[] GetVerticalIncrements()
        {
            var increments = new Double[this.Rows];
            for (var index = 0; index < increments.Length; index++) {
                increments[index] = VerticalIncrement;
            }

            return increments;
        }
    }
}
