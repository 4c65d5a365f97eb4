/*
 * Extension methods for time-series samples and 3D spatial grids. They drop null or missing
 * samples and compare grid sizes. They reduce a sequence of scalar or 2D-vector grids cell by cell
 * into one grid, find extreme values or vector lengths, extract a single Z layer, apply a linear
 * scale, and measure the gaps between sample times. The grid methods walk every (x, y, z) index
 * and skip null cells, so a null cell means "no value" throughout.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries;
public static class DataSampleExtensions
{

    /// <summary>
    /// Filters eagerly into a new array, so the caller gets a snapshot that later changes to the
    /// input array do not affect.
    /// </summary>
    public static DataSample<TValue>[] RemoveNullOrMissing<TValue>(this DataSample<TValue>[] samples)
    {
        return samples.Where(ds => ds != null && !ds.IsMissing).ToArray();
    }

    /// <summary>
    /// Unlike the array overload this is deferred: the filter runs each time the result is
    /// enumerated.
    /// </summary>
    public static IEnumerable<DataSample<TValue>> RemoveNullOrMissing<TValue>(this IEnumerable<DataSample<TValue>> samples)
    {
        return samples.Where(ds => ds != null && !ds.IsMissing);
    }

    /// <summary>
    /// Compares only the three axis lengths, never cell contents.
    /// </summary>
    public static bool HasSameDimension<TValue>(this SpatialField<TValue> reference, SpatialField<TValue> spatialField)
    {
        return reference.XLength == spatialField.XLength && reference.YLength == spatialField.YLength && reference.ZLength == spatialField.ZLength;
    }

    public static bool HasSameDimension(this SpatialVector2DField reference, SpatialVector2DField spatialField)
    {
        return reference.XLength == spatialField.XLength && reference.YLength == spatialField.YLength && reference.ZLength == spatialField.ZLength;
    }

    /// <summary>
    /// Returns null when the field has no cells or every cell is null; e.g. cells {null, 3, -1}
    /// give -1.
    /// </summary>
    public static double? GetMinimumValue(this SpatialField value)
    {
        double? result = null;

        for (int x = 0; x < value.XLength; x++)
        {
            for (int y = 0; y < value.YLength; y++)
            {
                for (int z = 0; z < value.ZLength; z++)
                {
                    double? item = value[x, y, z];
                    if (item != null)
                    {
                        if (result == null || ((double)item) < ((double)result))
                        {
                            result = (double)item;
                        }
                    }
                }
            }
        }

        return result;
    }

    public static double? GetMaximumValue(this SpatialField value)
    {
        double? result = null;

        for (int x = 0; x < value.XLength; x++)
        {
            for (int y = 0; y < value.YLength; y++)
            {
                for (int z = 0; z < value.ZLength; z++)
                {
                    double? item = value[x, y, z];
                    if (item != null)
                    {
                        if ((result == null) || ((double)item) > ((double)result))
                        {
                            result = (double)item;
                        }
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns null for an empty sequence. The source is enumerated again for every cell, so a
    /// lazily computed sequence is recomputed many times.
    /// </summary>
    public static SpatialField Max(this IEnumerable<SpatialField> source)
    {
        if (source.Count() == 0) return null;

        var target = InfluxDataSampleHelper.CreateSpatialField(source, double.MinValue);

        for (int x = 0; x < target.XLength; x++)
        {
            for (int y = 0; y < target.YLength; y++)
            {
                for (int z = 0; z < target.ZLength; z++)
                {
                    // Only cells that the helper left non-null in the template are filled; any
                    // cell it leaves null stays null in the result.
                    if (target[x, y, z] != null)
                    {
                        // LINQ Max over double? ignores null cells and yields null only if all
                        // inputs are null at this index; e.g. values 2, null, 5 give 5.
                        target[x, y, z] = source.Max(d => d[x, y, z]);
                    }
                }
            }
        }

        return target;
    }

    public static SpatialField Min(this IEnumerable<SpatialField> source)
    {
        if (source.Count() == 0) return null;

        var target = InfluxDataSampleHelper.CreateSpatialField(source, double.MinValue);

        for (int x = 0; x < target.XLength; x++)
        {
            for (int y = 0; y < target.YLength; y++)
            {
                for (int z = 0; z < target.ZLength; z++)
                {
                    if (target[x, y, z] != null)
                    {
                        // With values 2, null, 5 at this index the result is 2, because nulls are
                        // skipped.
                        target[x, y, z] = source.Min(d => d[x, y, z]);
                    }
                }
            }
        }

        return target;
    }

    public static SpatialField Average(this IEnumerable<SpatialField> source)
    {
        if (source.Count() == 0) return null;

        var target = InfluxDataSampleHelper.CreateSpatialField(source, double.MinValue);

        for (int x = 0; x < target.XLength; x++)
        {
            for (int y = 0; y < target.YLength; y++)
            {
                for (int z = 0; z < target.ZLength; z++)
                {
                    if (target[x, y, z] != null)
                    {
                        // Nulls are excluded from both the total and the count, so 2, null, 5
                        // averages to 3.5, not 7/3.
                        target[x, y, z] = source.Average(d => d[x, y, z]);
                    }
                }
            }
        }

        return target;
    }

    public static SpatialField Sum(this IEnumerable<SpatialField> source)
    {
        if (source.Count() == 0) return null;

        var target = InfluxDataSampleHelper.CreateSpatialField(source, double.MinValue);

        for (int x = 0; x < target.XLength; x++)
        {
            for (int y = 0; y < target.YLength; y++)
            {
                for (int z = 0; z < target.ZLength; z++)
                {
                    if (target[x, y, z] != null)
                    {
                        // LINQ Sum over double? skips nulls and gives 0 rather than null when
                        // every input is null; 2, null, 5 gives 7.
                        target[x, y, z] = source.Sum(d => d[x, y, z]);
                    }
                }
            }
        }


        return target;
    }

    /// <summary>
    /// Picks the vector with the greatest Length and returns the first such vector in sequence
    /// order. For example, (3,4) and (0,5) both have length 5, so the earlier one wins.
    /// </summary>
    public static Vector2D Max(this IEnumerable<Vector2D> source)
    {
        if (source.Count() == 0) return null;

        double minModulus = source.Max(v => v.Length);

        // Exact equality is reliable here because the compared value was read from the same
        // vector's Length.
        return source.First(v => v.Length == minModulus);
    }

    public static Vector2D Min(this IEnumerable<Vector2D> source)
    {
        if (source.Count() == 0) return null;

        double minModulus = source.Min(v => v.Length);

        return source.First(v => v.Length == minModulus);
    }

    /// <summary>
    /// Averages each component separately, so (1,2) and (3,6) give (2,4); the result need not equal
    /// any input vector.
    /// </summary>
    public static Vector2D Average(this IEnumerable<Vector2D> source)
    {
        if (source.Count() == 0) return null;

        return new Vector2D(source.Average(v => v.X), source.Average(v => v.Y));
    }

    /// <summary>
    /// Component-wise sum: (1,2) and (3,6) give (4,8).
    /// </summary>
    public static Vector2D Sum(this IEnumerable<Vector2D> source)
    {
        if (source.Count() == 0) return null;

        return new Vector2D(source.Sum(v => v.X), source.Sum(v => v.Y));
    }

    /// <summary>
    /// A cell is written only if every source grid has a vector there; otherwise it keeps whatever
    /// the template holds. The per-cell reduction is the length-based Max defined above in this
    /// class.
    /// </summary>
    public static SpatialVector2DField Max(this IEnumerable<SpatialVector2DField> source)
    {
        if (source.Count() == 0) return null;

        var target = InfluxDataSampleHelper.CreateSpatialField(source, new Vector2D(0, 0));

        for (int x = 0; x < target.XLength; x++)
        {
            for (int y = 0; y < target.YLength; y++)
            {
                for (int z = 0; z < target.ZLength; z++)
                {
                    if (source.All(s => s[x, y, z] != null))
                        target[x, y, z] = source.Select(d => d[x, y, z]).Max();
                }
            }
        }

        return target;
    }

    public static SpatialVector2DField Min(this IEnumerable<SpatialVector2DField> source)
    {
        if (source.Count() == 0) return null;

        var target = InfluxDataSampleHelper.CreateSpatialField(source, new Vector2D(0, 0));

        for (int x = 0; x < target.XLength; x++)
        {
            for (int y = 0; y < target.YLength; y++)
            {
                for (int z = 0; z < target.ZLength; z++)
                {
                    // Uses the length-based Min above, so the result is an existing vector with
                    // the smallest Length at this index.
                    if (source.All(s => s[x, y, z] != null))
                        target[x, y, z] = source.Select(d => d[x, y, z]).Min();
                }
            }
        }

        return target;
    }

    public static SpatialVector2DField Average(this IEnumerable<SpatialVector2DField> source)
    {
        if (source.Count() == 0) return null;

        var target = InfluxDataSampleHelper.CreateSpatialField(source, new Vector2D(0, 0));

        for (int x = 0; x < target.XLength; x++)
        {
            for (int y = 0; y < target.YLength; y++)
            {
                for (int z = 0; z < target.ZLength; z++)
                {
                    // Calls the component-wise Average above, so the cell may hold a vector not
                    // present in any source.
                    if (source.All(s => s[x, y, z] != null))
                        target[x, y, z] = source.Select(d => d[x, y, z]).Average();
                }
            }
        }

        return target;
    }

    public static SpatialVector2DField Sum(this IEnumerable<SpatialVector2DField> source)
    {
        if (source.Count() == 0) return null;

        var target = InfluxDataSampleHelper.CreateSpatialField(source, new Vector2D(0, 0));

        for (int x = 0; x < target.XLength; x++)
        {
            for (int y = 0; y < target.YLength; y++)
            {
                for (int z = 0; z < target.ZLength; z++)
                {
                    // Calls the component-wise Sum above on the vectors found at this index in all
                    // sources.
                    if (source.All(s => s[x, y, z] != null))
                        target[x, y, z] = source.Select(d => d[x, y, z]).Sum();
                }
            }
        }

        return target;
    }

    /// <summary>
    /// Returns the smallest vector length, not the vector itself. The result is null if no cell
    /// holds a vector.
    /// </summary>
    public static double? GetMinimumModulusValue(this SpatialVector2DField field)
    {
        double? result = null;

        for (int x = 0; x < field.XLength; x++)
        {
            for (int y = 0; y < field.YLength; y++)
            {
                for (int z = 0; z < field.ZLength; z++)
                {
                    Vector2D item = field[x, y, z];
                    if (item != null)
                    {
                        // The first non-null vector seeds the result; after that Math.Min keeps
                        // the running minimum.
                        result = result == null ? item.Length : Math.Min((double)result, item.Length);
                    }
                }
            }
        }

        return result;
    }

    public static double? GetMaximumModulusValue(this SpatialVector2DField field)
    {
        double? result = null;

        for (int x = 0; x < field.XLength; x++)
        {
            for (int y = 0; y < field.YLength; y++)
            {
                for (int z = 0; z < field.ZLength; z++)
                {
                    Vector2D item = field[x, y, z];
                    if (item != null)
                    {
                        // A lone vector (3,4) anywhere in the grid yields 5.
                        result = result == null ? item.Length : Math.Max((double)result, item.Length);
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Performs the same axis-length check as HasSameDimension, for non-generic scalar fields.
    /// </summary>
    public static bool DimensionsAreEqual(this SpatialField source, SpatialField field)
    {

        return (source.XLength == field.XLength && source.YLength == field.YLength && source.ZLength == field.ZLength);
    }

    public static SpatialField ExtractLayer(this SpatialField value, int layer)
    {
        // A single-layer field is returned as the same instance, not a copy, and the layer
        // argument is ignored.
        if (value.ZLength == 1)
        {
            return value;
        }
        else
        {
            SpatialField result = new(value.XLength, value.YLength, 1);

            // Out-of-range layers are clamped: with ZLength 4, layer -2 reads layer 0 and layer 7
            // reads layer 3.
            if (layer < 0)
            {
                layer = 0;
            }

            if (layer >= value.ZLength)
            {
                layer = value.ZLength - 1;
            }

            for (int x = 0; x < value.XLength; x++)
            {
                for (int y = 0; y < value.YLength; y++)
                {
                    // Copies one X-Y slice through the two-index indexer of the one-layer result.
                    result[x, y] = value[x, y, layer];
                }
            }

            return result;
        }
    }

    public static SpatialVector2DField ExtractLayer(this SpatialVector2DField value, int layer)
    {
        // Unlike the scalar overload, an out-of-range layer is not clamped: the whole input field
        // comes back. For example, ZLength 4 with layer 4 returns all four layers.
        if (value.ZLength == 1 || layer < 0 || layer >= value.ZLength)
        {
            return value;
        }
        else
        {
            SpatialVector2DField result = new(value.XLength, value.YLength, 1);

            for (int x = 0; x < value.XLength; x++)
            {
                for (int y = 0; y < value.YLength; y++)
                {
                    result[x, y] = value[x, y, layer];
                }
            }

            return result;
        }
    }

    public static SpatialField Scale(this SpatialField value, double scale, double offset)
    {
        // Writes into a fresh field of equal size, so the input is never modified.
        SpatialField result = new(value.XLength, value.YLength, value.ZLength);
        for (int x = 0; x < value.XLength; x++)
        {
            for (int y = 0; y < value.YLength; y++)
            {
                for (int z = 0; z < value.ZLength; z++)
                {
                    double? item = value[x, y, z];
                    // Null cells are not written, so they keep the new field's initial content.
                    if (item != null)
                    {
                        // Linear map value * scale + offset; a cell of 2 with scale 3 and offset 1
                        // becomes 7.
                        result[x, y, z] = (value[x, y, z] * scale) + offset;
                    }
                }
            }
        }

        return result;
    }

    public static SpatialVector2DField Scale(this SpatialVector2DField value, double scale, double offset)
    {
        SpatialVector2DField result = new(value.XLength, value.YLength, value.ZLength);

        for (int x = 0; x < value.XLength; x++)
        {
            for (int y = 0; y < value.YLength; y++)
            {
                for (int z = 0; z < value.ZLength; z++)
                {
                    if (value[x, y, z] != null)
                    {
                        // The same scale and offset apply to each component, so (1,2) with scale 2
                        // and offset 1 becomes (3,5).
                        double newX = value[x, y, z].X * scale + offset;
                        double newY = value[x, y, z].Y * scale + offset;
                        result[x, y, z] = new Vector2D(newX, newY);
                    }
                }
            }
        }
        return result;
    }

    public static IEnumerable<TimeSpan> GetIntervalsBetweenSamples(this IEnumerable<IDataSample> samples)
    {
        // A null or single-sample input yields an empty list rather than null.
        if (samples == null || samples.Count() < 2)
        {
            return new List<TimeSpan>();
        }
        // Pairs each sample with the next one, so n samples give n-1 intervals in input order.
        // Times 0s, 10s and 25s give 10s and 15s. Unsorted input gives negative spans.
        return samples.Zip(samples.Skip(1), (current, next) => next.Time - current.Time);
    }
}
