using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Spatial;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// The SpatialToSpatialIDW interpolation computes weights according to the IDW algotithm.
    /// </summary>
    /// <remarks>
    /// Associates an SpatialField to a spatial time series.
    /// The returned data samples are of type 'SpatialField'.
    /// </remarks>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "SpatialToSpatialIDWSpatialField")]
    public sealed class SpatialToSpatialIDWSpatialField : SpatialToSpatialInterpolerBase<SpatialField>
    {
        /// <summary>
        /// Inputs of computing
        /// </summary>
        private TimeSeriesBase<SpatialField> inputTimeSeries;

        /// <summary>
        /// output time series
        /// </summary>
        private TimeSeriesBase<SpatialField> timeSeries;

        /// <summary>
        /// Input data sample.
        /// </summary>
        private DataSample<SpatialField> inputDataSample;

        /// <summary>
        /// precomputed data
        /// </summary>
        CellDependency[] cellDependencies = null;

        public SpatialToSpatialIDWSpatialField()
        {
            Power = 1;

            MaxNeighbors = 4;
        }

        /// <summary>
        /// Gets or sets the maximum number of neighbors that will be used to
        /// compute the new value of each point in the destination spatial grid.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "MaxNeighbors")]
        [PositiveValue(false)]
        public int MaxNeighbors { get; set; }

        /// <summary>
        /// Gets or sets the power.
        /// </summary>
        /// <value>The power.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "Power")]
        [PositiveValue(false)]
        public int Power { get; set; }

        #region Computing

        /// <summary>
        /// Interpolate the given data.
        /// </summary>
        /// <param name="computeInputs">Interpolation function used to interpolate.</param>
        /// <param name="time">Time of the input data sample used to interpolate.</param>
        /// <returns>Result as <see cref="DataSample{T}" />.</returns>
        public override DataSample<SpatialField> Compute(InterpolationMethodInputs<SpatialField> computeInputs, DateTime time)
        {
            // The inputs are stored on the instance because InterpolateData reads them from fields
            // rather than parameters.
            this.inputTimeSeries = computeInputs.Input;
            this.timeSeries = computeInputs.TimeSeries;
            this.inputDataSample = computeInputs.GetInputData(time);

            // Dependencies are built on the first call only and reused afterwards, so the grids,
            // MaxNeighbors and Power are read only once per instance.
            if (this.cellDependencies == null)
            {
                SpatialGridInflux inputGridInflux = SpatialGridInflux.CastToInfluxGrid(((SpatialTimeSeries)this.inputTimeSeries).SpatialGrid);
                SpatialGridInflux outputGridInflux = SpatialGridInflux.CastToInfluxGrid(((SpatialTimeSeries)this.timeSeries).SpatialGrid);

                // Builds, for each output cell, its input neighbours and their weights, using at
                // most MaxNeighbors neighbours and the IDW exponent Power.
                var idw = new CellDependencyManager(this.MaxNeighbors, this.Power);
                this.cellDependencies = idw.GetCellDependencies(inputGridInflux, outputGridInflux);
            }

            return InterpolateData(time);
        }

        #endregion Computing

        #region Private

        /// <summary>
        /// Interpolate the input with the current compute inputs.
        /// </summary>
        /// <param name="time">DateTime</param>
        /// <returns>The interpolation result as a DataSample SpatialField</returns>
        internal DataSample<SpatialField> InterpolateData(DateTime time)
        {
            // A null or missing input gives a missing output stamped with the requested time.
            if (this.inputDataSample == null || this.inputDataSample.IsMissing)
            {
                return InfluxDataSampleHelper.CreateMissing<SpatialField>(time);
            }

            SpatialGridInflux outputGridInflux = ((SpatialTimeSeries)this.timeSeries).SpatialGrid as SpatialGridInflux;

            var spatialField = new SpatialField(outputGridInflux.Columns, outputGridInflux.Rows);

            foreach (var dep in cellDependencies)
            {
                // A cell whose dependency has no value stays null.
                double? valueAtCell = null;

                if (dep.HasValue)
                {
                    valueAtCell = 0;

                    double totalWeight = 0;

                    foreach (var neighbor in dep.Neighbors)
                    {
                        var neighborValue = this.inputDataSample.Value[neighbor.Column, neighbor.Row];
                        // Null input cells are skipped and their weight is left out of the total,
                        // so the remaining weights are renormalised. With weights 0.6 and 0.4 and
                        // the second neighbour null, the cell gets exactly the first neighbour's
                        // value.
                        if (neighborValue != null)
                        {
                            totalWeight += neighbor.Weight;
                            valueAtCell += neighbor.Weight * neighborValue;
                        }
                    }

                    if (totalWeight > 0)
                    {
                        valueAtCell = valueAtCell / totalWeight;
                    }
                    else
                    {
                        // When every neighbour is null the cell becomes null, not 0.
                        valueAtCell = null;
                    }
                }

                spatialField[dep.Column, dep.Row] = valueAtCell;
            }

            // The result keeps the input sample's time, validity and quality, not the requested
            // time.
            return InfluxDataSampleHelper.CreateRaw<SpatialField>(this.inputDataSample.Time, spatialField, this.inputDataSample.IsValid, this.inputDataSample.Quality);
        }

        #endregion Private
    }
}
