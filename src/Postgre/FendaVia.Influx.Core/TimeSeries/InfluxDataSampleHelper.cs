using System.Diagnostics;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using Lordetro.Em2s.Application.BuildingBlocks;
using Lordetro.Em2s.Application.Web.API.Abstractions.TimeSeries;

namespace FendaVia.Influx.TimeSeries;

/// <summary>
/// Class that contains all static method to manage <see cref="DataSample{T}" />.
/// </summary>
public static class InfluxDataSampleHelper
{
    /// <summary>
    /// This is the default point count for SimplifyDataSample, and it also sets how many time steps
    /// the range is split into.
    /// </summary>
    private const int Threshold = 1000;
    private const double DeadBand = 0.1;
    private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

    /// <summary>
    /// Create a raw sample
    /// </summary>
    public static DataSample<TValue> CreateRaw<TValue>(DateTime time, TValue value, bool isValid = true, DataSampleQuality quality = DataSampleQuality.Certain)
    {
        // The builder is returned through its implicit conversion to DataSample.
        return CreateRawBuilder(time, value, isValid, quality);
    }

    /// <summary>
    /// Create a raw sample
    /// </summary>
    public static DataSampleBuilder<TValue> CreateRawBuilder<TValue>(DateTime time, TValue value, bool isValid = true, DataSampleQuality quality = DataSampleQuality.Certain)
    {
        var result = new DataSampleBuilder<TValue>(time, value)
        {
            IsValid = isValid,
            Status = DataSampleStatus.Raw,
            Quality = quality
        };

        // UpdatedTime is the creation time in UTC, not the sample time.
        return result.WithUpdatedTime(DateTime.UtcNow);
    }

    /// <summary>
    /// Transform a sample to a new one with a new value. The updated time of the source sample is kept.
    /// </summary>
    public static DataSample<T> TransformSample<T>(DataSample<T> dataSample, T newValue)
    {
        // UpdatedTime is set back to the source value so a transformed sample still reports when
        // the source was updated.
        return new DataSampleBuilder<T>(dataSample).WithValue(newValue).WithUpdatedTime(dataSample.UpdatedTime);
    }

    /// <summary>
    /// Create a new user sampleDataSample
    /// </summary>
    public static DataSample<TValue> CreateUser<TValue>(DateTime time, TValue value, bool isValid = true, DataSampleQuality quality = DataSampleQuality.Certain)
    {
        return CreateUserBuilder(time, value, isValid, quality).Build();
    }

    /// <summary>
    /// Create a new user sampleDataSample
    /// </summary>
    public static DataSampleBuilder<TValue> CreateUserBuilder<TValue>(DateTime time, TValue value, bool isValid = true, DataSampleQuality quality = DataSampleQuality.Certain)
    {
        var result = new DataSampleBuilder<TValue>(time, value)
        {
            IsValid = isValid,
            Status = DataSampleStatus.User,
            Quality = quality
        };

        return result.WithUpdatedTime(DateTime.UtcNow);
    }

    /// <summary>
    /// Create a missing dataSample
    /// </summary>
    public static DataSample<TValue> CreateMissing<TValue>(DateTime time)
    {
        return CreateMissingBuilder<TValue>(time);
    }

    /// <summary>
    /// Create a missing dataSample
    /// </summary>
    public static DataSampleBuilder<TValue> CreateMissingBuilder<TValue>(DateTime time)
    {
        // Guard calls on the time before the missing sample is built.
        time.IsUtcDateTime();
        time.HasNoMillisecond();
        return DataSampleBuilder<TValue>.CreateMissing(time).WithStatus(DataSampleStatus.Raw).WithUpdatedTime(DateTime.UtcNow);
    }

    /// <summary>
    /// Create a sized spatial field with a predictible value in all his cell. Result field will have the same dimension
    /// than the sources fields.
    /// </summary>
    /// <param name="sources">Sources fields. At least one needed, if more than one, all must have the same dimensions.</param>
    /// <param name="fillValue">Cell value used for filling result field. If null, no default value is set.
    /// Ussally, <see cref="double.NaN" /> is used. This value can prevent computing.</param>
    public static SpatialField CreateSpatialField(IEnumerable<SpatialField> sources, double? fillValue)
    {
        sources.AllItemsAreNotNull();
        sources.Count().IsGreaterThan(0);
        var firstField = sources.First();
        if (sources.Any(source => !firstField.HasSameDimension(source)))
        {
            throw new InvalidOperationException(TimeSeriesResources.FieldSizesAreNotTheSame);
        }

        var spatialField = new SpatialField(firstField.XLength, firstField.YLength, firstField.ZLength);
        // A null fillValue returns an unfilled field with the source dimensions.
        if (!fillValue.HasValue)
        {
            return spatialField;
        }

        for (var x = 0; x < spatialField.XLength; x++)
        {
            for (var y = 0; y < spatialField.YLength; y++)
            {
                for (var z = 0; z < spatialField.ZLength; z++)
                {
                    // A cell gets fillValue only where every source has a value; other cells stay
                    // as created.
                    if (!sources.All(s => s[x, y, z].HasValue))
                    {
                        continue;
                    }

                    spatialField[x, y, z] = fillValue;
                }
            }
        }

        return spatialField;

    }

    /// <summary>
    /// Create a sized spatial fields with a predictible value in all his cell
    /// </summary>
    /// <param name="columns">X Axis cells count</param>
    /// <param name="rows">Y Axis cells count</param>
    /// <param name="level">Z Axis cells count</param>
    /// <param name="fillValue">Cell value used for filling field. If null, no default value is set.
    /// Ussally, <see cref="double.NaN" /> is used. This value can prevent computing.</param>
    public static SpatialField CreateSpatialField(int columns, int rows, int level, double? fillValue)
    {
        var spatialField = new SpatialField(columns, rows, level);
        // There is no null check here, so a null fillValue is written into every cell.
        for (var x = 0; x < spatialField.XLength; x++)
        {
            for (var y = 0; y < spatialField.YLength; y++)
            {
                for (var z = 0; z < spatialField.ZLength; z++)
                {
                    spatialField[x, y, z] = fillValue;
                }
            }
        }

        return spatialField;
    }

    /// <summary>
    /// Create a sized spatial field with a predictible value in all his cell. Result field will have the same dimension
    /// than the sources fields.
    /// </summary>
    /// <param name="sources">Sources fields. At least one needed, if more than one, all must have the same dimensions.</param>
    /// <param name="fillValue">Cell value used for filling result field. If null, no default value is set.
    /// Ussally, <see cref="double.NaN" /> is used. This value can prevent computing.</param>
    public static SpatialVector2DField CreateSpatialField(IEnumerable<SpatialVector2DField> sources, Vector2D fillValue)
    {
        sources.AllItemsAreNotNull();
        sources.Count().IsGreaterThan(0);
        var firstField = sources.First();
        if (sources.Any(source => !firstField.HasSameDimension(source)))
        {
            throw new InvalidOperationException(TimeSeriesResources.FieldSizesAreNotTheSame);
        }

        // Source cell values are ignored and every cell is filled, unlike the SpatialField
        // overload.
        return CreateSpatialVector2DField(firstField.XLength, firstField.YLength, firstField.ZLength, fillValue);
    }

    /// <summary>
    /// Duplicate a spatial field
    /// </summary>
    /// <param name="field">Source <see cref="SpatialField" /></param>
    /// <returns>A copy of <see cref="SpatialField" /></returns>
    public static SpatialField DuplicateSpatialField(SpatialField field)
    {
        var spatialField = new SpatialField(field.XLength, field.YLength, field.ZLength);
        for (var x = 0; x < field.XLength; x++)
        {
            for (var y = 0; y < field.YLength; y++)
            {
                for (var z = 0; z < field.ZLength; z++)
                {
                    spatialField[x, y, z] = field[x, y, z];
                }
            }
        }

        return spatialField;
    }

    /// <summary>
    /// Create a sized spatial fields with a predictible value in all his cell
    /// </summary>
    /// <param name="columns">X Axis cells count</param>
    /// <param name="rows">Y Axis cells count</param>
    /// <param name="level">Z Axis cells count</param>
    /// <param name="fillValue">Cell value used for filling field. If null, no default value is set.
    /// Ussally, <see cref="double.NaN" /> is used. This value can prevent computing.</param>
    public static SpatialVector2DField CreateSpatialVector2DField(int columns, int rows, int level, Vector2D fillValue)
    {
        var spatialField = new SpatialVector2DField(columns, rows, level);
        if (fillValue == null)
        {
            return spatialField;
        }

        for (var x = 0; x < spatialField.XLength; x++)
        {
            for (var y = 0; y < spatialField.YLength; y++)
            {
                for (var z = 0; z < spatialField.ZLength; z++)
                {
                    spatialField[x, y, z] = fillValue;
                }
            }
        }

        return spatialField;
    }

    /// <summary>
    /// Duplicate a spatial field with one level
    /// </summary>
    /// <param name="field">Source <see cref="SpatialField" /></param>
    /// <param name="zindexFilter">Index level filter</param>
    /// <returns>A new <see cref="SpatialField" /> of one level from source <see cref="SpatialField" /></returns>
    public static SpatialField DuplicateSpatialField(SpatialField field, int zindexFilter)
    {
        var spatialField = new SpatialField(field.XLength, field.YLength, 1);
        // Valid levels are 0 to ZLength - 1. The result always has a single level.
        if (zindexFilter < 0 || zindexFilter >= field.ZLength)
        {
            throw new IndexOutOfRangeException(TimeSeriesResources.ZIndexLevelIsOutOfRange);
        }

        for (var x = 0; x < field.XLength; x++)
        {
            for (var y = 0; y < field.YLength; y++)
            {
                spatialField[x, y, 0] = field[x, y, zindexFilter];
            }
        }

        return spatialField;
    }

    /// <summary>
    /// Simplify a signal to a maximum of 1000 samples. Signal is not simplified if samples count is less than <see cref="Threshold" />
    /// </summary>
    /// <param name="startTime">The start time</param>
    /// <param name="endTime">The end time</param>
    /// <param name="dataSamples">The outputs</param>
    /// <returns>Simplified signal</returns>
    public static DataSample<double>[] SimplifyDataSample(DateTime startTime, DateTime endTime,
        DataSample<double>[] dataSamples)
    {
        return SimplifyDataSample(startTime, endTime, dataSamples, Threshold, DeadBand);
    }

    /// <summary>
    /// Create an list of time compliant series based on a list of series. <br />
    /// All the given series will have the same number of samples and the same times. <br />
    /// This method uses the forward step synchronization.<br />
    /// </summary>
    /// <param name="seriesData">Series of data for synchronization</param>
    /// <returns>List of data synchronized</returns>
    public static IReadOnlyList<DataSample<TValue>[]> SynchronizeSeriesSamplesUsingForwardStep<TValue>(IEnumerable<IEnumerable<DataSample<TValue>>> seriesData)
    {
        var items = seriesData
            .Select(s => new SynchronizeSeriesSamplesUsingForwardStepAggregator<TValue>
            {
                OriginalData = s.ToList(),
                Index = 0,
                FinalData = new List<DataSample<TValue>>()
            }).ToList();

        // These are all distinct times of all series, in ascending order, and each output array
        // gets exactly one sample per time. Each series must be sorted by time because its cursor
        // only moves forward.
        foreach (var currentTime in items.SelectMany(s => s.OriginalData.Select(d => d.Time)).OrderBy(d => d)
                     .Distinct().ToList())
        {
            foreach (var item in items)
            {
                // Moves the cursor over all samples at or before currentTime and remembers the
                // last one.
                while (item.Index < item.OriginalData.Count)
                {
                    if (item.OriginalData[item.Index].Time <= currentTime)
                    {
                        item.PreviousSample = item.OriginalData[item.Index];
                        item.Index++;
                    }
                    else
                    {
                        break;
                    }
                }

                // The carried sample is added unchanged and keeps its own Time. Before a series'
                // first sample, a missing sample at currentTime is used. Example: A at 0 and 10
                // with B at 5 gives times 0, 5, 10; A yields A0, A0, A10 and B yields missing, B5,
                // B5.
                if (item.PreviousSample != null)
                {
                    item.FinalData.Add(item.PreviousSample);
                }
                else
                {
                    item.FinalData.Add(DataSample<TValue>.CreateMissing(currentTime));
                }
            }
        }

        return items.Select(d => d.FinalData.ToArray()).ToList();
    }

    /// <summary>
    /// Resample data. Missing data will be added if they are no data.
    /// </summary>
    public static DataSample<TValue>[] ResampleData<TValue>(DateTime startTime, DateTime endTime,
        DataSample<TValue>[] dataSamples,
        TimeSpan timeStep)
    {
        var workingTime = startTime;
        var items = new List<DataSample<TValue>>();
        // Grid times run from startTime in timeStep increments while strictly before endTime, so
        // timeStep must be positive for the loop to end. Example: 00:00 to 01:00 by 15 minutes
        // gives 00:00, 00:15, 00:30 and 00:45.
        while (workingTime < endTime)
        {
            // Takes the last sample at or before the grid time, which assumes dataSamples is in
            // ascending time order. Grid times before the first sample become missing.
            var dataSample = dataSamples.LastOrDefault(d => d.Time <= workingTime);
            if (dataSample == null)
            {
                items.Add(CreateMissing<TValue>(workingTime));
            }
            else
            {
                var dataSampleBuilder = new DataSampleBuilder<TValue>(dataSample);
                dataSampleBuilder.WithTime(workingTime);
                items.Add(dataSampleBuilder);
            }

            workingTime = workingTime + timeStep;
        }

        return items.ToArray();
    }
    
    /// <summary>
    /// Replace missing data samples by raw samples containing this value, whatever the validity of the data.
    /// </summary>
    /// <param name="dataSamples">The data samples to work on.</param>
    /// <param name="replaceValue">The value to replace missing values</param>
    /// <remarks>
    /// Useful to avoid some unwanted data behaviour in dataSeriesCurve.
    /// </remarks>
    public static DataSample<TValue>[] ReplaceMissing<TValue>(
        this IEnumerable<DataSample<TValue>> dataSamples,
        TValue replaceValue)
        => ReplaceDataWithValidity(dataSamples, replaceValue, sample => sample.IsMissing);

    /// <summary>
    /// Replace missing or invalid data samples by raw samples containing this value.
    /// </summary>
    /// <param name="dataSamples">The data samples to work on.</param>
    /// <param name="replaceValue">The value to replace invalid or missing values</param>
    /// <remarks>
    /// Useful to avoid some unwanted data behaviour in dataSeriesCurve.
    /// </remarks>
    /// <seealso cref="ReplaceMissing{TValue}(IEnumerable{DataSample{TValue}}, TValue)"/>
    /// <returns>Modified data samples</returns>
    public static DataSample<T>[] ReplaceInvalidOrMissingData<T>(IEnumerable<DataSample<T>> dataSamples, T replaceValue)
        => ReplaceDataWithValidity(dataSamples, replaceValue, sample => sample.IsInvalidOrMissing());

    /// <summary>
    /// Simplify a signal to a limited number of samples.
    /// </summary>
    /// <param name="startTime">The start time</param>
    /// <param name="endTime">The end time</param>
    /// <param name="dataSamples">The data</param>
    /// <param name="threshold">Threshold of data points to activate the sort of signal</param>
    /// <param name="deadBand">Hysteresis for sorting signal values where the time step
    /// is smaller than the necessary time step between data.</param>
    /// <returns>Simplified data</returns>
    public static DataSample<double>[] SimplifyDataSample(DateTime startTime,
        DateTime endTime,
        DataSample<double>[] dataSamples,
        int threshold, double deadBand)
    {
        // Below the threshold the input is returned as it is, missing samples included. From the
        // threshold upward, missing samples are dropped. After a gap, each kept point can be
        // preceded by up to two bucket extremes.
        if (dataSamples.Length < threshold)
        {
            return dataSamples;
        }

        var dataWithoutMissingData = dataSamples.Where(d => d.IsNotMissing()).ToList();
        if (dataWithoutMissingData.Count == 0)
        {
            // When every sample is missing, the result is empty.
            return dataWithoutMissingData.ToArray();
        }

        // The range is cut into threshold steps. Samples closer than one step to the last kept
        // sample are folded into a min/max bucket. Example: a one-day range with threshold 1000
        // gives a step of 86.4 seconds.
        var timeStep = TimeSpan.FromSeconds((endTime - startTime).TotalSeconds / threshold);

        var finalSample = new List<DataSample<double>> { dataWithoutMissingData[0] };
        var preSample = dataWithoutMissingData[0];
        DataSample<double>? minSample = null;
        DataSample<double>? maxSample = null;
        foreach (var sample in dataWithoutMissingData.Skip(1))
        {
            if (sample.Time - preSample.Time > timeStep)
            {
                // The bucket is flushed when a sample lands more than one step after the last kept
                // one. If the whole bucket stayed below the last kept value, only its minimum is
                // kept. If it stayed above, only its maximum is kept. Otherwise both extremes are
                // kept in time order, so peaks and troughs survive the reduction.
                if (minSample != null)
                {
                    // minSample and maxSample are always set and cleared together, so maxSample is
                    // not null here.
                    if (maxSample!.Value < preSample.Value)
                    {
                        finalSample.Add(minSample);
                    }
                    else if (minSample.Value > preSample.Value)
                    {
                        finalSample.Add(maxSample);
                    }
                    else
                    {
                        if (minSample.Time < maxSample.Time)
                        {
                            finalSample.Add(minSample);
                            finalSample.Add(maxSample);
                        }
                        else
                        {
                            finalSample.Add(maxSample);
                            finalSample.Add(minSample);
                        }
                    }

                    minSample = null;
                    maxSample = null;
                }

                finalSample.Add(sample);
                preSample = sample;
            }
            else if (preSample.IsValid != sample.IsValid)
            {
                finalSample.Add(sample);
                preSample = sample;
            }
            else
            {
                if (minSample == null)
                {
                    minSample = sample;
                    maxSample = sample;
                }
                else
                {
                    if (sample.Value > maxSample!.Value)
                    {
                        maxSample = sample;
                    }

                    if (sample.Value < minSample.Value)
                    {
                        minSample = sample;
                    }
                }
            }
        }

        // The last non-missing sample is always kept so the simplified signal ends where the
        // source does. The check avoids adding it twice.
        if (finalSample[^1] != dataWithoutMissingData[^1])
        {
            finalSample.Add(dataWithoutMissingData[^1]);
        }

        TraceSource.TraceVerbose(
            $"Signal simplication reduce from {dataSamples.Length} to {finalSample.Count}");
        return finalSample.ToArray();
    }

    /// <summary>
    /// Aggregate time series
    /// </summary>
    /// <param name="timeSeriesData">Collection of time series</param>
    /// <param name="aggregationFunction">Aggregation function</param>
    /// <returns>The time series aggregated</returns>
    public static DataSample<double>[] AggregateTimeSeries(
        IEnumerable<DataSample<double>[]> timeSeriesData, AggregationFunction aggregationFunction)
    {
        timeSeriesData.IsNotNull();
        timeSeriesData.AllItemsAreNotNull();

        var timeSeries = timeSeriesData.ToList();
        if (aggregationFunction == AggregationFunction.None)
        {
            // None would leave nothing to combine.
            throw new NotSupportedException("An aggregation must be used");
        }

        if (timeSeries.Count == 0)
        {
            // With no series, the result is empty.
            return [];
        }

        var expectedCount = timeSeries[0].Length;
        if (timeSeries.Any(collection => collection.Length != expectedCount))
        {
            throw new InvalidOperationException($"One of the collection has not {expectedCount} samples");
        }

        var samplesGroupedByTime = timeSeries
            .SelectMany(s => s.ToList())
            .GroupBy(sample => sample.Time)
            .ToDictionary(time => time.Key, sample => sample.ToList());
        // Each series has expectedCount samples, so all series must share exactly the same set of
        // times. Example: two series at t0, t1, t2 give 3 keys; if one has t3 instead of t2 there
        // are 4 keys and the call throws.
        if (samplesGroupedByTime.Keys.Count != expectedCount)
        {
            throw new InvalidOperationException("Invalid inputs, a sample is needed for each time step.");
        }

        var results = new List<DataSampleBuilder<double>>();

        foreach (var time in samplesGroupedByTime.Keys)
        {
            var samplesInTime = samplesGroupedByTime[time].Where(d => d.IsNotMissing()).ToList();
            if (samplesInTime.Count == 0)
            {
                results.Add(DataSampleBuilder<double>.CreateMissing(time));
            }
            else
            {
                var values = samplesInTime.Select(ds => ds.Value);
                // This resolves to the double? overload. WeightedMean and Integral return null
                // here, and that time is then left out of the result.
                var value = Aggregate(aggregationFunction, values);
                if (value.HasValue)
                {
                    var sampleResult = new DataSampleBuilder<double>(time, value.Value)
                    {
                        IsValid = samplesInTime.GetMergedValidity(),
                        Quality = samplesInTime.Count != samplesGroupedByTime[time].Count
                            ? DataSampleQuality.Degraded
                            : samplesInTime.ComputeDefaultDataSampleQualityMethod(),
                    };
                    results.Add(sampleResult);
                }
            }
        }

        return results.Select(x => x.Build()).ToArray();
    }

    /// <summary>
    /// Aggregate all the given data samples into a single value, ignoring NaN and invalid samples.
    /// If all samples are missing or invalid, the returned value is null.
    /// </summary>
    public static double? AggregateDataSamples(AggregationFunction aggregationFunction, IEnumerable<DataSample<double>> dataSamples)
    {
        dataSamples.IsNotNull();
        dataSamples.AllItemsAreNotNull();
        // These two functions do not reduce to a single value.
        if (aggregationFunction == AggregationFunction.None ||
            aggregationFunction == AggregationFunction.IncrementalSum)
        {
            throw new NotSupportedException();
        }

        var data = dataSamples.Where(d => d.IsValidAndNotMissing()).ToList();
        if (data.Count == 0)
        {
            return null;
        }

        // A single valid sample is its own aggregate, whatever the function.
        if (data.Count == 1)
        {
            return data[0].Value;
        }

        var startDate = data[0].Time;
        // One second is added because intervals exclude their end, so the last sample still falls
        // inside. Example: samples at 10:00:00 and 10:05:00 give a single period from 10:00:00 to
        // 10:05:01 with a step of 5 minutes 1 second. This assumes ascending time order.
        var endDate = data[^1].Time.AddSeconds(1);
        var aggregation = AggregateDataSamples(startDate, endDate, endDate - startDate, aggregationFunction, data);

        if (aggregation.Length != 1)
        {
            throw new NotSupportedException("Only one sample was expected");
        }

        var resultedData = aggregation[0];

        if (resultedData.IsMissing)
        {
            return null;
        }

        return resultedData.Value;
    }

    /// <summary>
    /// Aggregate all the given data samples into several <paramref name="timeStep"/> values. Spaning from <paramref name="startTime"/>, to <paramref name="endTime"/>
    /// The interval must be multiple of <paramref name="timeStep"/>. Null sample in inputs are not considered. Invalid data is used.
    /// </summary>
    /// <param name="startTime">The start time, the first element will be greater or equal than the start time.</param>
    /// <param name="endTime">The end time, the last element will be lower than the end time.</param>
    /// <param name="timeStep">The time step, used to create the interval sizes</param>
    /// <param name="aggregationFunction">The aggregation function.</param>
    /// <param name="dataSamples">Raw data samples</param>
    /// <param name="cancellationToken"></param>
    public static DataSample<TValue>[] AggregateDataSamples<TValue>(DateTime startTime, DateTime endTime, TimeSpan timeStep,
        AggregationFunction aggregationFunction, IEnumerable<DataSample<TValue>> dataSamples,
        CancellationToken cancellationToken = default)
    {
        // endTime must be after startTime, and timeStep must be positive.
        endTime.IsGreaterThan(startTime);
        timeStep.IsGreaterThan(TimeSpan.Zero);

        var computePeriod = ComputePeriod.Create(startTime, endTime, timeStep);

        return AggregateDataSamples(computePeriod, aggregationFunction, dataSamples, cancellationToken);
    }

    /// <summary>
    /// Aggregate all the given data samples into several <paramref name="timeStep"/> values. Spaning from <paramref name="startTime"/>, to <paramref name="endTime"/>
    /// The interval must be multiple of <paramref name="timeStep"/>. Null sample in inputs are not considered. Invalid data is used.
    /// </summary>
    /// <param name="computePeriod">The compute period with starttime, end time, timestep and all pre calculated and stored intervals</param>
    /// <param name="aggregationFunction">The aggregation function.</param>
    /// <param name="dataSamples">Raw data samples</param>
    /// <param name="cancellationToken"></param>
    public static DataSample<TValue>[] AggregateDataSamples<TValue>(ComputePeriod computePeriod, AggregationFunction aggregationFunction, IEnumerable<DataSample<TValue>> dataSamples,
        CancellationToken cancellationToken = default)
    {
        computePeriod.IsNotNull();
        dataSamples.IsNotNull();
        dataSamples.AllItemsAreNotNull();

        var startTime = computePeriod.StartTime;
        var endTime = computePeriod.EndTime;

        if (aggregationFunction == AggregationFunction.None)
        {
            // None returns the samples unchanged and ignores the period.
            return dataSamples.ToArray();
        }

        if (aggregationFunction == AggregationFunction.IncrementalSum)
        {
            // IncrementalSum uses only the period bounds, not the intervals.
            return IncrementalSum(dataSamples, startTime, endTime, cancellationToken);
        }

        var result = new List<DataSample<TValue>>();
        var index = 0;
        foreach (var interval in computePeriod.Intervals)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Intervals are walked with one forward-only cursor, so samples must be in ascending
            // time order. Samples before the first interval or between intervals are skipped. Each
            // interval is half-open, [StartTime, EndTime).
            while (index < dataSamples.Count() && dataSamples.ElementAt(index).Time < interval.StartTime)
            {
                index++;
            }

            var dataInPeriod = new List<DataSample<TValue>>();
            while (index < dataSamples.Count() && dataSamples.ElementAt(index).Time < interval.EndTime)
            {
                dataInPeriod.Add(dataSamples.ElementAt(index));
                index++;
            }

            // Only valid, non-missing samples of the interval feed the aggregate.
            dataInPeriod = dataInPeriod.Where(d => d.IsValidAndNotMissing()).ToList();

            // The full series is passed as well so WeightedMean and Integral can use a sample from
            // before the interval start.
            result.Add(ComputeValue(aggregationFunction, dataSamples, interval.StartTime, interval.EndTime, dataInPeriod));
        }

        return result.ToArray();
    }

    /// <summary>
    /// Aggregate all the valid and not missing given data samples into several <paramref name="timeStep"/> values. Spaning from <paramref name="startTime"/>, to <paramref name="endTime"/>
    /// The interval must be multiple of <paramref name="timeStep"/>.
    /// </summary>
    /// <param name="computePeriod">The compute period with starttime, end time, timestep and all pre calculated and stored intervals</param>
    /// <param name="aggregationFunction">The aggregation function.</param>
    /// <param name="dataSamples">Raw data samples</param>
    /// <param name="cancellationToken"></param>
    public static DataSample<TValue>[] AggregateValidDataSamples<TValue>(ComputePeriod computePeriod, AggregationFunction aggregationFunction, IEnumerable<DataSample<TValue>> dataSamples,
         CancellationToken cancellationToken = default)
    {

        if (aggregationFunction == AggregationFunction.None)
        {
            return dataSamples.ToArray();
        }

        var validAndNotMissingDataSamples = dataSamples.Where(e => e.IsValidAndNotMissing()).ToArray();
        // When no sample is valid and not missing, the input is returned unaggregated, so the
        // result then does not follow the intervals.
        return validAndNotMissingDataSamples.Length == 0 ? dataSamples.ToArray() : AggregateDataSamples(computePeriod, aggregationFunction, validAndNotMissingDataSamples, cancellationToken);
    }

    /// <summary>
    /// Aggregate all the given data samples into several <paramref name="timeStep"/> values. Spaning from <paramref name="startTime"/>, to <paramref name="endTime"/>
    /// The interval must be multiple of <paramref name="timeStep"/>. Null sample in inputs are not considered. Invalid data is used.
    /// </summary>
    /// <param name="dataSamples">Raw data samples</param>
    /// <param name="computePeriod">The compute period with starttime, end time, timestep and all pre calculated and stored intervals</param>
    /// <param name="aggregationFunction">The aggregation function.</param>
    /// <param name="replaceValueMissing">Value to replace for missing samples minutes</param>
    /// <param name="cancellationToken"></param>
    public static DataSample<double>[] AggregateDataSamples(ComputePeriod computePeriod, AggregationFunction aggregationFunction,
        IList<DataSample<double>> dataSamples, double? replaceValueMissing, CancellationToken cancellationToken = default)
    {
        var result = AggregateDataSamples(computePeriod, aggregationFunction, dataSamples, cancellationToken);

        if (replaceValueMissing.HasValue)
        {
            // Missing interval results become raw samples holding replaceValueMissing.
            result = result.ReplaceMissing(replaceValueMissing.Value);
        }

        return result.ToArray();
    }

    /// <summary>
    /// Convert to DataSampleValidity.
    /// </summary>
    public static ClientDataSampleValidity ToClientDataSampleValidity(this DataSample dataSample)
    {
        // Missing is checked first, so a sample that is both missing and invalid is reported as
        // missing.
        if (dataSample.IsMissing)
        {
            return ClientDataSampleValidity.Missing;
        }

        if (!dataSample.IsValid)
        {
            return ClientDataSampleValidity.Invalid;
        }

        return ClientDataSampleValidity.Valid;
    }

    /// <summary>
    /// Convert to DataSampleValidityStatus.
    /// </summary>
    public static DataSampleValidityStatus GetValidityStatus(DataSampleStatus status, bool isValid)
    {
        if (isValid)
        {
            if (status == DataSampleStatus.User)
            {
                return DataSampleValidityStatus.ValidUser;
            }

            // Estimated is reported as reconstructed.
            if (status == DataSampleStatus.Reconstructed || status == DataSampleStatus.Estimated)
            {
                return DataSampleValidityStatus.ValidReconstructed;
            }

            return DataSampleValidityStatus.Valid;
        }

        // Only User keeps its own invalid status; every other status maps to Invalid.
        if (status == DataSampleStatus.User)
        {
            return DataSampleValidityStatus.InvalidUser;
        }

        return DataSampleValidityStatus.Invalid;
    }

    /// <summary>
    /// Gets the validity status of the most risky sample.
    /// </summary>
    public static DataSampleValidityStatus GetMergedValidityStatus<T>(IList<DataSample<T>> dataSamples)
    {
        // An empty list counts as valid.
        if (dataSamples.Count == 0)
        {
            return DataSampleValidityStatus.Valid;
        }

        var isValid = dataSamples.GetMergedValidity();
        // The lowest Priority value wins. When that is Raw but some sample is Reconstructed,
        // Reconstructed is used so the result still reports the reconstruction.
        var status = DataSampleStatus.FromPriority(dataSamples.Min(sample => sample.Status.Priority));
        if (status == DataSampleStatus.Raw && dataSamples.Any(x => x.Status == DataSampleStatus.Reconstructed))
        {
            status = DataSampleStatus.Reconstructed;
        }

        return GetValidityStatus(status, isValid);
    }

    /// <summary>
    /// Matching samples are replaced by raw, valid, certain samples at the same time with a new
    /// update time. The result is sorted by time, and OrderBy is stable, so for equal times kept
    /// samples come before replacements. dataSamples is enumerated twice.
    /// </summary>
    private static DataSample<T>[] ReplaceDataWithValidity<T>(IEnumerable<DataSample<T>> dataSamples, T replaceValue,
        Func<DataSample<T>, bool> samplesToRemoveFunction)
    {
        var replacedSamples = new List<DataSample<T>>(dataSamples
            .Where(samplesToRemoveFunction)
            .Select(d => CreateRaw(d.Time, replaceValue)));

        var keptSamples = new List<DataSample<T>>(dataSamples
            .Where(d => !samplesToRemoveFunction(d)));
        keptSamples.AddRange(replacedSamples);

        return keptSamples.OrderBy(d => d.Time).ToArray();
    }

    #region private

    private static DataSample<TValue> ComputeValue<TValue>(AggregationFunction aggregationFunction,
        IEnumerable<DataSample<TValue>> data, DateTime startPeriod, DateTime endPeriod,
        List<DataSample<TValue>> dataInPeriod)
    {
        TValue value;
        // WeightedMean and Integral take this path only when some sample lies at or before the
        // interval start, so a value is known from the start of the period. They use every valid
        // sample, not only those inside the interval.
        if (data.Any(e => e.Time <= startPeriod))
        {
            //we can compute weighted mean and integral
            if (aggregationFunction == AggregationFunction.WeightedMean ||
                aggregationFunction == AggregationFunction.Integral)
            {
                if (typeof(TValue) != typeof(double))
                {
                    throw new NotSupportedException($"type {typeof(TValue)} is not supported for weigthed mean and integral, only double are supported");
                }

                var filteredValues = (data as IEnumerable<DataSample<double>>)!.Where(sample => sample.IsValidAndNotMissing());

                double? mean = null;

                if (aggregationFunction == AggregationFunction.WeightedMean)
                {
                    mean = ScalarMathMethods.WeightedMean(startPeriod, endPeriod, filteredValues);
                }
                else
                {
                    mean = ScalarMathMethods.Integral(startPeriod, endPeriod, filteredValues);
                }

                if (!mean.HasValue)
                {
                    return DataSampleHelper.CreateMissing<TValue>(startPeriod);
                }

                value = ConvertTo<TValue>(mean);
            }
            else if (dataInPeriod.Count > 0)
            {
                value = Aggregate(aggregationFunction, dataInPeriod.Select(sample => sample.Value));
            }
            else
            {
                return DataSampleHelper.CreateMissing<TValue>(startPeriod);
            }
        }
        else if (dataInPeriod.Count > 0)
        {
            value = Aggregate(aggregationFunction, dataInPeriod.Select(sample => sample.Value));
        }
        else
        {
            return DataSampleHelper.CreateMissing<TValue>(startPeriod);
        }

        // The result is stamped at the interval start and is always raw, valid and certain,
        // whatever the validity and quality of the inputs.
        return DataSampleHelper.CreateRaw(startPeriod, value, true, DataSampleQuality.Certain);
    }

    private static TValue Aggregate<TValue>(AggregationFunction aggregationFunction, IEnumerable<TValue> values)
    {
        // Dispatches on the element type; values must be double, SpatialField or
        // SpatialVector2DField.
        if (values is IEnumerable<double> doubles)
        {
            return ConvertTo<TValue>(Aggregate(aggregationFunction, doubles));
        }

        if (values is IEnumerable<SpatialField> spatialFields)
        {
            return ConvertTo<TValue>(Aggregate(aggregationFunction, spatialFields));
        }

        if (values is IEnumerable<SpatialVector2DField> spatialVector2DFields)
        {
            return ConvertTo<TValue>(Aggregate(aggregationFunction, spatialVector2DFields));
        }

        throw new NotSupportedException($"typef {typeof(TValue)} is not supported for agregation");
    }

    /// <summary>
    /// Average, Min, Max and Last throw on an empty sequence, and callers only pass non-empty
    /// values. LastValue depends on the order of the values.
    /// </summary>
    private static double? Aggregate(AggregationFunction aggregationFunction, IEnumerable<double> values)
    {
        return aggregationFunction switch
        {
            AggregationFunction.Sum => values.Sum(),
            AggregationFunction.Avg => values.Average(),
            AggregationFunction.Min => values.Min(),
            AggregationFunction.Max => values.Max(),
            AggregationFunction.LastValue => values.Last(),
            AggregationFunction.WeightedMean => null,//work on data samples, not on values
            AggregationFunction.Integral => null,//work on data samples, not on values
            _ => throw new NotSupportedException()
        };
    }
    
    private static SpatialField? Aggregate(AggregationFunction aggregationFunction, IEnumerable<SpatialField> values)
    {
        // Fields have no LastValue, so it falls to the NotSupportedException branch.
        return aggregationFunction switch
        {
            AggregationFunction.Sum => values.Sum(),
            AggregationFunction.Avg => values.Average(),
            AggregationFunction.Min => values.Min(),
            AggregationFunction.Max => values.Max(),
            AggregationFunction.WeightedMean => null,//work on data samples, not on values
            AggregationFunction.Integral => null,//work on data samples, not on values
            _ => throw new NotSupportedException()
        };
    }
    
    private static SpatialVector2DField? Aggregate(AggregationFunction aggregationFunction, IEnumerable<SpatialVector2DField> values)
    {
        return aggregationFunction switch
        {
            AggregationFunction.Sum => values.Sum(),
            AggregationFunction.Avg => values.Average(),
            AggregationFunction.Min => values.Min(),
            AggregationFunction.Max => values.Max(),
            AggregationFunction.WeightedMean => null,//work on data samples, not on values
            AggregationFunction.Integral => null,//work on data samples, not on values
            _ => throw new NotSupportedException()
        };
    }

    private static DataSample<TValue>[] IncrementalSum<TValue>(IEnumerable<DataSample<TValue>> data,
        DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default)
    {
        var result = new List<DataSample<TValue>>();

        // Samples are kept in the closed range [startDate, endDate], both ends included.
        var originalSamples = data.Where(d => d.IsValidAndNotMissing())
            .Where(d => d.Time >= startDate && d.Time <= endDate)
            .ToList();
        var sumValue = default(TValue);
        // When the first sample is after startDate, a zero of the same shape is emitted at
        // startDate so the running sum starts at the period start. Example: start 10:00 with 2 at
        // 10:05 and 3 at 10:10 gives 0 at 10:00, 2 at 10:05 and 5 at 10:10.
        if (originalSamples.Count > 0 && originalSamples[0].Time != startDate)
        {
            sumValue = CreateDefaultValue(originalSamples[0].Value);
            result.Add(CreateRaw(startDate, sumValue));
        }

        foreach (var originalSample in originalSamples)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The running sum goes through the generic dispatch, so only double, SpatialField and
            // SpatialVector2DField values are supported.
            sumValue = Aggregate(AggregationFunction.Sum, new[] { sumValue, originalSample.Value });
            result.Add(CreateRaw(originalSample.Time, sumValue));
        }

        if (result.Count > 0 && result[^1].Time != originalSamples[^1].Time)
        {
            result.Add(CreateRaw(originalSamples[^1].Time, sumValue));
        }

        return result.ToArray();
    }

    /// <summary>
    /// Builds a zero shaped like the reference: 0 for a double, or a field of the same dimensions
    /// filled with zeros.
    /// </summary>
    private static TValue CreateDefaultValue<TValue>(TValue referenceValue)
    {
        if (referenceValue is double)
        {
            return ConvertTo<TValue>(0d);
        }

        if (referenceValue is SpatialField spatialField)
        {
            return ConvertTo<TValue>(CreateSpatialField(spatialField.XLength, spatialField.YLength,
                spatialField.ZLength, 0d));
        }

        if (referenceValue is SpatialVector2DField vectorField)
        {
            return ConvertTo<TValue>(CreateSpatialVector2DField(vectorField.XLength, vectorField.YLength, vectorField.ZLength, new Vector2D(0, 0)));
        }
        
        throw new NotSupportedException("value type " + typeof(TValue).Name + " is not supported");
    }

    private static TValue ConvertTo<TValue>(object value)
    {
        return (TValue)Convert.ChangeType(value, typeof(TValue));
    }
    #endregion

    /// <summary>
    /// Applies a display scale and offset (value * scale + offset) to the values of the samples; missing samples are kept as they are.
    /// </summary>
    public static DataSample<double>[] ApplyDataScale(double dataScale, double dataOffset, DataSample<double>[] dataSamples)
    {
        return ApplyDataScale(dataScale, dataOffset, dataSamples, v => (v * dataScale) + dataOffset);
    }

    /// <summary>
    /// Applies a display scale and offset to every cell of the spatial fields of the samples.
    /// </summary>
    public static DataSample<SpatialField>[] ApplyDataScale(double dataScale, double dataOffset, DataSample<SpatialField>[] dataSamples)
    {
        return ApplyDataScale(dataScale, dataOffset, dataSamples, v => v.Scale(dataScale, dataOffset));
    }

    /// <summary>
    /// Applies a display scale and offset to both components of every vector of the samples.
    /// </summary>
    public static DataSample<SpatialVector2DField>[] ApplyDataScale(double dataScale, double dataOffset, DataSample<SpatialVector2DField>[] dataSamples)
    {
        return ApplyDataScale(dataScale, dataOffset, dataSamples, v => v.Scale(dataScale, dataOffset));
    }

    private static DataSample<TValue>[] ApplyDataScale<TValue>(double dataScale, double dataOffset, DataSample<TValue>[] dataSamples, Func<TValue, TValue> scale)
    {
        // With scale 1 and offset 0, or a null array, the input array itself is returned, not a
        // copy.
        if (dataSamples == null || (dataScale == 1 && dataOffset == 0))
        {
            return dataSamples;
        }

        return dataSamples
            .Select(ds => ds == null || ds.IsMissing || ds.Value == null ? ds : TransformSample(ds, scale(ds.Value)))
            .ToArray();
    }

    /// <summary>
    /// Holds per-series cursor state for forward-step synchronization: the source list, the read
    /// position, the last sample reached and the aligned output.
    /// </summary>
    private class SynchronizeSeriesSamplesUsingForwardStepAggregator<TValue>
    {
        public List<DataSample<TValue>> OriginalData { get; set; } = null!;

        public List<DataSample<TValue>> FinalData { get; set; } = null!;

        public DataSample<TValue>? PreviousSample { get; set; }

        public int Index { get; set; }
    }
}
