/*
 * Immutable snapshot of one time-series sample of a binary value type, holding the value, its
 * sample time and last update time, the ignored, valid and missing flags, quality, status and tags
 * as name/value pairs, all set once by the constructor.
 */
using System;
using FendaVia.Em2s.TimeSeries;
using System.Collections.Generic;

namespace FendaVia.Influx.Em2sExtensions.TimeSeries;

public sealed class BinaryDataSampleInfo<TValue>
{
    public BinaryDataSampleInfo(TValue value, DateTime time, bool isIgnored, bool isValid, DataSampleQuality quality, DataSampleStatusInfo status, bool isMissing, KeyValuePair<string, string>[] tags, DateTime updatedTime)
    {
        Value = value;
        // The constructor's time argument is exposed as Date and kept apart from UpdatedTime.
        Date = time;
        IsIgnored = isIgnored;
        IsValid = isValid;
        Quality = quality;
        Status = status;
        IsMissing = isMissing;
        Tags = tags;
        UpdatedTime = updatedTime;
    }
    
    public bool IsIgnored { get; }
    
    public bool IsValid { get; }
    
    public DataSampleQuality Quality { get; }

    public DataSampleStatusInfo Status { get; }

    public bool IsMissing { get; }

    public KeyValuePair<string, string>[] Tags { get; }
    
    public TValue Value { get; }
    
    public DateTime Date { get; }
    
    public DateTime UpdatedTime { get; }
}
