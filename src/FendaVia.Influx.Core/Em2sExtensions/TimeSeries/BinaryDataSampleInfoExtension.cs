/*
 * Turns a stored DataSample into a BinaryDataSampleInfo and returns null for a null sample. The
 * value type must be one of four binary field types, or NotSupportedException is thrown even for
 * samples that are not missing. A missing sample gets a per-type placeholder value instead of its
 * own. Tags are flattened to name/value pairs, and the status is mapped onto the matching
 * DataSampleStatusInfo member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Em2sExtensions.TimeSeries;

public static class BinaryDataSampleInfoExtension
{
    public static BinaryDataSampleInfo<TValue>? ToBinaryDataSampleInfo<TValue>(this DataSample<TValue>? dataSample)
    {
        if (dataSample is null)
        {
            return null;
        }
        // The placeholder for missing samples is built before IsMissing is checked. The later cast
        // to TValue holds because each branch builds an instance of exactly the matched type.
        object missingValue;
        var valueType = typeof(TValue);
        if (valueType == typeof(TableField))
        {
            missingValue = new TableField(new TableTimeSeriesColumn[0]);
        }
        else if (valueType == typeof(SpatialField))
        {
            missingValue = new SpatialField(1);
        }
        else if (valueType == typeof(Vector2D))
        {
            missingValue = new Vector2D();
        }
        else if (valueType == typeof(SpatialVector2DField))
        {
            missingValue = new SpatialVector2DField(1);
        }
        else
        {
            throw new NotSupportedException("Type not supported as binary sample");
        }
        
        var tags = dataSample.Tags.Select(t => new KeyValuePair<string, string>(t.Name,t.Value)).ToArray();
        var status = dataSample.Status.ConvertToDataSampleStatusInfo();
        var retVal = new BinaryDataSampleInfo<TValue>(dataSample.IsMissing ? (TValue)missingValue : dataSample.Value, dataSample.Time, dataSample.IsIgnored, dataSample.IsValid, dataSample.Quality, status,dataSample.IsMissing, tags, dataSample.UpdatedTime);
        return retVal;
    }

    private static DataSampleStatusInfo ConvertToDataSampleStatusInfo(this DataSampleStatus status)
    {
        if (status == DataSampleStatus.Raw)
        {
            return DataSampleStatusInfo.Raw;
        }

        if (status == DataSampleStatus.User)
        {
            return DataSampleStatusInfo.User;
        }

        if (status == DataSampleStatus.Reconstructed)
        {
            return DataSampleStatusInfo.Reconstructed;
        }

        if (status == DataSampleStatus.Estimated)
        {
            return DataSampleStatusInfo.Estimated;
        }

        // Any status other than Raw, User, Reconstructed and Estimated has no counterpart and
        // throws.
        throw new NotSupportedException();
    }
}
