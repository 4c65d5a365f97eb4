/*
 * Supplies the double and SpatialField behaviour that the generic ModelMixedInput<double,
 * SpatialField> base leaves abstract: comparing values, spreading a scalar over a grid,
 * interpolating linearly in time, aggregating several samples, and filling null grid elements with
 * DefaultValue. The class keeps no state of its own, and DefaultValue is inherited. The
 * interpolation, conversion and aggregation overrides only read their arguments and build a new
 * sample through InfluxDataSampleHelper.CreateRaw, stamped with the requested or source time. The
 * null-replacement override instead edits the field it is given in place.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.TimeSeries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// class to manage an input to a model defined by mixing scalar and spatial timeseries using a SpatialGridInflux
    /// </summary>
    [DataContract(Name = "ModelMixedInputDoubleBase", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "ModelMixedInputDoubleBase")]
    public abstract class ModelMixedInputDoubleBase : ModelMixedInput<double, SpatialField>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected ModelMixedInputDoubleBase()
        {
        }

        /// <summary>
        /// Compares double values
        /// </summary>
        protected override bool ValuesAreEqual(double value1, double value2)
        {
            // Exact comparison with no tolerance, so values that differ only by rounding, such as
            // 0.1 + 0.2 and 0.3, count as different, and NaN never equals itself.
            return value1 == value2;
        }

        /// <summary>
        /// Compares spatial field values element by element
        /// </summary>
        protected override bool ValuesAreEqual(SpatialField value1, SpatialField value2)
        {
            // Fields of different shape are unequal without any element being read.
            if (value1.XLength != value2.XLength ||
                value1.YLength != value2.YLength ||
                value1.ZLength != value2.ZLength)
            {
                return false;
            }

            for (int x = 0; x < value1.XLength; x++)
            {
                for (int y = 0; y < value1.YLength; y++)
                {
                    for (int z = 0; z < value1.ZLength; z++)
                    {
                        double? v1 = value1[x, y, z];
                        double? v2 = value2[x, y, z];

                        // Lifted comparison of nullable doubles: two nulls are equal, and a null
                        // and a number are not.
                        if (v1 != v2)
                            return false;
                    }
                }
            }
            return true;
        }

        protected override DataSample<SpatialField> ConvertScalarToSpatial(DataSample<double> scalarDataSample, SpatialGridInflux grid)
        {
            // The field is sized from the grid's column and row counts, and only the positions
            // listed in grid.Cells receive the scalar; other positions keep whatever the new field
            // starts with. The sample keeps the scalar's time.
            SpatialField spatialDataSample = new SpatialField(grid.Columns, grid.Rows);
            foreach (SpatialCell cell in grid.Cells)
            {
                spatialDataSample[cell.Column, cell.Row] = scalarDataSample.Value;
            }
            return InfluxDataSampleHelper.CreateRaw(scalarDataSample.Time, spatialDataSample, true);
        }

        protected override DataSample<double> LinearInterpolationScalarData(DateTime time, DataSample<double> previousDataSample, DataSample<double> nextDataSample)
        {
            return DataResamplingHelper.LinearlyInterpolate(time, previousDataSample as DataSample<double>, nextDataSample as DataSample<double>);
        }

        protected override DataSample<SpatialField> LinearInterpolationSpatialData(DateTime time, DataSample<SpatialField> previousDataSample, DataSample<SpatialField> nextDataSample)
        {
            // Interpolation is by elapsed seconds. With 10 at the previous time, 20 sixty seconds
            // later and a target fifteen seconds after the previous time, an element becomes (20 -
            // 10) / 60 * 15 + 10 = 12.5.
            double secondsBetweenSamples = (nextDataSample.Time - previousDataSample.Time).TotalSeconds;
            double secondsFromPreviousSample = (time - previousDataSample.Time).TotalSeconds;

            // The result takes its X and Y sizes from the previous sample, and the next sample is
            // read at the same coordinates, so both samples are expected to share one shape.
            SpatialField result = new SpatialField(previousDataSample.Value.XLength, previousDataSample.Value.YLength);
            for (int x = 0; x < result.XLength; x++)
            {
                for (int y = 0; y < result.YLength; y++)
                {
                    for (int z = 0; z < result.ZLength; z++)
                    {
                        // An element missing in either sample is left unassigned in the result
                        // instead of being interpolated.
                        if (previousDataSample.Value[x, y, z].HasValue && nextDataSample.Value[x, y, z].HasValue)
                        {
                            result[x, y, z] = ((nextDataSample.Value[x, y, z].Value - previousDataSample.Value[x, y, z].Value) / secondsBetweenSamples) * secondsFromPreviousSample + previousDataSample.Value[x, y, z].Value;
                        }
                    }
                }
            }
            return InfluxDataSampleHelper.CreateRaw(time, result, true);
        }

        protected override DataSample<double> AggregateScalarDataSamples(DateTime time, ModelInputAggregation aggregationFunction, IEnumerable<DataSample<double>> dataSamples)
        {
            double? result = null;
            // Any aggregation other than Sum, Avg, Min or Max throws NotSupportedException.
            switch (aggregationFunction)
            {
                case ModelInputAggregation.Sum:
                    result = dataSamples.Sum(d => d.Value);
                    break;
                case ModelInputAggregation.Avg:
                    result = dataSamples.Average(d => d.Value);
                    break;
                case ModelInputAggregation.Min:
                    result = dataSamples.Min(d => d.Value);
                    break;
                case ModelInputAggregation.Max:
                    result = dataSamples.Max(d => d.Value);
                    break;
                default:
                    throw new NotSupportedException();
            }
            // A null aggregate yields a null sample rather than a sample carrying no value.
            if (result.HasValue)
            {
                return InfluxDataSampleHelper.CreateRaw(time, result.Value, true);
            }
            return null;
        }

        protected override DataSample<SpatialField> AggregateSpatialDataSamples(DateTime time, ModelInputAggregation aggregationFunction, IEnumerable<DataSample<SpatialField>> dataSamples)
        {
            SpatialField result = null;
            switch (aggregationFunction)
            {
                case ModelInputAggregation.Sum:
                    result = dataSamples.Select(d => d.Value).Sum();
                    break;
                case ModelInputAggregation.Avg:
                    result = dataSamples.Select(d => d.Value).Average();
                    break;
                case ModelInputAggregation.Min:
                    result = dataSamples.Select(d => d.Value).Min();
                    break;
                case ModelInputAggregation.Max:
                    result = dataSamples.Select(d => d.Value).Max();
                    break;
                default:
                    throw new NotSupportedException();
            }
            // Same null handling as the scalar aggregation: no field means no sample.
            if (result != null)
            {
                return InfluxDataSampleHelper.CreateRaw(time, result, true);
            }
            return null;
        }

        protected override void ReplaceSpatialNullValuesByDefaultValue(SpatialField value)
        {
            for (int x = 0; x < value.XLength; x++)
            {
                for (int y = 0; y < value.YLength; y++)
                {
                    for (int z = 0; z < value.ZLength; z++)
                    {
                        // Only null elements are overwritten with DefaultValue; elements holding a
                        // value, including zero, are kept.
                        if (value[x, y, z] == null)
                        {
                            value[x, y, z] = DefaultValue;
                        }
                    }
                }
            }
        }
    }
}
