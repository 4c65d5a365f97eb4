/*
 * Builds, for one rain area, a list of per-interval ratios that pair total rainfall with a net
 * rain-over-volume value. The net value is the sum of the "add" model series minus the sum of the
 * "sub" model series. Create gathers the area's raw rain series and its steady flow model series,
 * then AppendRatios computes one ratio per usable interval. Both values are computed through
 * SumAllSeries, which aligns series by timestamp in AggregateTimeSeries and reduces them to one
 * sample stamped at the interval start. Only Id and Ratios reach JSON output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Newtonsoft.Json;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.ECP
{
    public class RainRatioEntity
    {
        /// <summary>
        /// Leaves Ratios null, so it must be assigned, for example by deserialization, before
        /// ratios are appended.
        /// </summary>
        public RainRatioEntity()
        {
        }

        internal RainRatioEntity(Guid entityId, string name, ScalarTimeSeries rainfall, ScalarTimeSeries[] subVolumes, ScalarTimeSeries[] addVolumes)
        {
            Id = entityId;
            Name = name;
            RainfallSeries = rainfall;
            SubRainOverVolumes = subVolumes;
            AddRainOverVolumes = addVolumes;
            // Starts empty so that AppendRatios can add to it directly.
            Ratios = new List<RainRatio>();
        }

        public Guid Id { get; set; }

        public List<RainRatio> Ratios { get; set; }

        [JsonIgnore]
        public string Name { get; set; }

        [JsonIgnore]
        internal ScalarTimeSeries RainfallSeries { get; }

        [JsonIgnore]
        internal ScalarTimeSeries[] SubRainOverVolumes { get; }

        [JsonIgnore]
        internal ScalarTimeSeries[] AddRainOverVolumes { get; }


        /// <summary>
        /// Throws InvalidOperationException, after tracing the message, when the area has no raw
        /// rain series or no attached SteadyFlowAreaProperties.
        /// </summary>
        public static RainRatioEntity Create(RainArea area)
        {
            var dataset = area.GetRawRainTimeSeries();
            if (dataset == null)
            {
                string message = $"No raw rain series has been found for entity {area.Name} ('{area.Id}')";
                TraceSource.TraceError(message);
                throw new InvalidOperationException(message);
            }

            var property = area.GetAttachedProperty<SteadyFlowAreaProperties>();
            if (property == null)
            {
                string message = $"No steady flow property has has been found for entity {area.Name} ('{area.Id}')";
                TraceSource.TraceError(message);
                throw new InvalidOperationException(message);
            }

            // Each model contributes its hourly rain-over-volume series, and a model's series may
            // be null because SumAllSeries filters null entries out.
            var addVolumeRainDatasets =
                    property.SteadyFlowDiagModelAdd
                            .Select(model => model.HourlyRainOverVolumeTimeSeries).ToArray();

            var subVolumeRainDatasets =
                    property.SteadyFlowDiagModelSub
                            .Select(model => model.HourlyRainOverVolumeTimeSeries).ToArray();

            // The constructor takes the sub series before the add series.
            return new RainRatioEntity(
                    area.Id,
                    area.Name,
                    dataset,
                    subVolumeRainDatasets,
                    addVolumeRainDatasets
                    );
        }

        /// <summary>
        /// Null intervals and intervals missing a start or end add nothing. Every other interval
        /// appends exactly one ratio, so passing the same interval twice appends it twice.
        /// </summary>
        public void AppendRatios(params IntervalTime[] intervals)
        {
            foreach (var interval in intervals)
            {
                if (interval == null)
                    continue;

                if (interval.Start == null || interval.End == null)
                    continue;

                // A null RainfallSeries is dropped by the null filter, leaving no series, so the
                // rainfall comes back as an invalid 0.
                var rainfall = SumAllSeries(interval, RainfallSeries);
                var rafow = ComputeRainfallOverVolume(interval);
                Ratios.Add(
                        new RainRatio(
                                interval.Start.Value,
                                interval.End.Value,
                                rainfall.Value,
                                rafow.Value, // Uses sub & add series 
                                rafow.IsValid && rainfall.IsValid
                                )
                        );
            }
        }


        internal static DataSample<double> SumAllSeries(IntervalTime interval, params ScalarTimeSeries[] series)
        {
            // An empty series array, such as an area with no add models, yields a valid 0 instead
            // of an invalid sample.
            if (interval == null || interval.Start == null || interval.End == null || series.Length == 0)
                return InfluxDataSampleHelper.CreateRaw(interval.Start.Value, .0);

           
            DataSample<double>[] sum = AggregateTimeSeries(
                    series.Where(s => s != null)
                          .Select(s => s.GetDataSamples<double>(interval.Start.Value, interval.End.Value))
                          , AggregationFunction.Sum);

            // This check also catches an empty result, because All is true on an empty array, and
            // the single invalid sample that AggregateTimeSeries returns on misalignment.
            if (sum.All(ds => ds.IsInvalid()))
                return InfluxDataSampleHelper.CreateRaw(interval.Start.Value, .0, false);

            // Sums the per-timestamp totals over the whole interval. For example, two series [1,
            // 2] and [3, missing] give per-timestamp sums 4 and 2, then a total of 6.
            var value = InfluxDataSampleHelper.AggregateDataSamples(
                    AggregationFunction.Sum,
                    sum);

            if (value != null)
                return InfluxDataSampleHelper.CreateRaw(interval.Start.Value, value.Value);
            return InfluxDataSampleHelper.CreateRaw(interval.Start.Value, .0, false);
        }

        internal DataSample<double> ComputeRainfallOverVolume(IntervalTime interval)
        {
            var add = SumAllSeries(interval, AddRainOverVolumes);
            var sub = SumAllSeries(interval, SubRainOverVolumes);

            // For example, add 10 and sub 4 give 6. If either side is invalid, the result is an
            // invalid 0.
            if (add.IsValid && sub.IsValid)
                return InfluxDataSampleHelper.CreateRaw(interval.Start.Value, add.Value - sub.Value);
            return InfluxDataSampleHelper.CreateRaw(interval.Start.Value, .0, false);
        }

        internal static DataSample<double>[] AggregateTimeSeries(IEnumerable<DataSample<double>[]> timeSeriesData, AggregationFunction aggregationFunction)
        {
            ValidationHelper.IsNotNull(timeSeriesData);
            ValidationHelper.AllItemsAreNotNull(timeSeriesData);

            var seriesList = timeSeriesData.ToList();

            // Rejects None before any input checks, even when there are no series.
            switch (aggregationFunction)
            {
                case AggregationFunction.None:
                    throw new NotSupportedException();
            }
            if (seriesList.Count == 0)
                return Array.Empty<DataSample<double>>();

            // Every series must have the same number of samples as the first one. Otherwise a
            // single invalid sample dated at today's UTC midnight is returned.
            int expectedCount = seriesList.First().Length;

            if (!seriesList.All(ds => ds.Length == expectedCount))
            {
                TraceSource.TraceWarning("Stormwater and collected volume timestamp are not synchronized.");
                return new DataSample<double>[]
                {
                    InfluxDataSampleHelper.CreateRaw(DateTime.UtcNow.Date, 0.0, false)
                };
            }

            var grouped = seriesList
                    .SelectMany(s => s.ToList())
                    .GroupBy(sample => sample.Time)
                    .ToDictionary(time => time.Key, sample => sample.ToList());

            // The count of distinct timestamps must equal the per-series length. For example, two
            // 3-sample series with one shifted timestamp give 4 keys and are rejected.
            if (grouped == null || grouped.Keys?.Count != expectedCount)
            {
                TraceSource.TraceWarning("Invalid inputs, a sample is needed for each time step.");
                return new DataSample<double>[]
                {
                    InfluxDataSampleHelper.CreateRaw(DateTime.UtcNow.Date, 0.0, false)
                };
            }

            var builders = new List<DataSampleBuilder<double>>();
            foreach (var time in grouped.Keys)
            {
                // Missing samples are left out of the aggregate. A timestamp where every sample is
                // missing produces a missing sample.
                var samples = grouped[time].Where(d => d.IsNotMissing()).ToList();
                if (samples.Count == 0)
                {
                    builders.Add(DataSampleBuilder<double>.CreateMissing(time));
                    continue;
                }

                double value = 0.0;
                switch (aggregationFunction)
                {
                    case AggregationFunction.Sum: value = samples.Select(ds => ds.Value).Sum(); break;
                    case AggregationFunction.Avg: value = samples.Select(ds => ds.Value).Average(); break;
                    case AggregationFunction.Min: value = samples.Select(ds => ds.Value).Min(); break;
                    case AggregationFunction.Max: value = samples.Select(ds => ds.Value).Max(); break;
                    default:
                        throw new NotSupportedException();
                }

                var builder = new DataSampleBuilder<double>(time, value);

                builder.IsValid = ComputeMethodHelper.GetMergedValidity(samples);
                // If any series was missing at this time, the quality is marked Missing even
                // though the value was computed from the remaining samples.
                builder.Quality = samples.Count != grouped[time].Count ? DataSampleQuality.Missing :
                    ComputeMethodHelper.ComputeDefaultDataSampleQualityMethod(samples);

                builders.Add(builder);
            }

            return builders.Select(x => x.Build()).ToArray();
        }

        /// <summary>
        /// Shared by all instances for the error and warning traces.
        /// </summary>
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
    }
}
