/*
 * Computes one named scalar value for an entity at the query time, from either a single sample or
 * an aggregate of samples over a period, and passes it to a converter with scale, offset, quantity
 * and validity applied. GetDataAsync finds the entity's time series by property name and opens a
 * query-options scope for ScenarioId. It then branches on Aggregation: None goes through
 * GetInstantDataSampleAsync, which picks observed, forecast or best-of-both lookups by
 * DataSamplesType; any other function goes through GetInterval and GetIntervalDataSamplesAsync and
 * folds the samples. Deserialization hooks restore defaults and parse the aggregation period from
 * its text form.
 */
using FendaVia.Influx.DataSources.AreaDataSources;
using FendaVia.Em2s;
using FendaVia.Em2s.Core;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.Web.API.Abstractions.TimeSeries;
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace FendaVia.Influx.Client
{
    public class InstantTimeSeriesDataSourceItem
    {
        /// <summary>
        /// Raw text of the aggregation period read during deserialization; OnDeserialized parses it
        /// into AggregationPeriod and then sets it back to null.
        /// </summary>
        [DataMember(Name = "aggregationPeriod")]
        private string serializedAggregationPeriod;

        /// <summary>
        /// Defaults are a sum over a one-day period, identity scaling (scale 1, offset 0) and
        /// observed samples.
        /// </summary>
        public InstantTimeSeriesDataSourceItem()
        {
            this.Aggregation = AggregationFunction.Sum;
            this.AggregationPeriod = InfluxPeriodSpan.FromDays(1);
            this.DataScale = 1;
            this.DataOffset = 0;
            this.DataSamplesType = DataSamplesTypes.Observed;
        }

        public string Name { get; set; }

        public DataSamplesTypes DataSamplesType { get; set; }

        public string EntityPropertyName { get; set; }

        public AggregationFunction Aggregation { get; set; }

        public InfluxPeriodSpan AggregationPeriod { get; set; }

        /// <summary>
        /// When set, GetInterval uses a window running forward from the query time by this span,
        /// and AggregationPeriod is ignored.
        /// </summary>
        public TimeSpan? AggregationForecastPeriod { get; set; }

        /// <summary>
        /// The reported value is raw * DataScale + DataOffset; for example raw 20 with scale 1.8
        /// and offset 32 gives 68.
        /// </summary>
        public double DataScale { get; set; }

        public double DataOffset { get; set; }

        /// <summary>
        /// When not blank, this must be the exact name of a StandardQuantities member, because
        /// Enum.Parse throws an ArgumentException for any other text.
        /// </summary>
        public string OverridenQuantityName { get; set; }

        public Guid? ScenarioId { get; set; }

        /// <summary>
        /// Requires a non-blank EntityPropertyName and a query whose EntityId has a value, since
        /// EntityId.Value throws when it is null; if no sample is found the converter gets a null
        /// value.
        /// </summary>
        internal async Task<ClientNamedValue> GetDataAsync(IInfluxDataSourceContext context, WebNamedValuesQuery query)
        {
            if (String.IsNullOrWhiteSpace(this.EntityPropertyName))
            {
                throw new InvalidOperationException("EntityPropertyName cannot be null or empty.");
            }
            InfluxEntity entity = context.EntityStore.GetEntity<InfluxEntity>(query.EntityId.Value);

            var timeSeries = entity.GetScalarTimeSeriesByPropertyName(this.EntityPropertyName);

            // An entity with no scalar series under this property name ends the call here, before
            // any sample is read.
            if (timeSeries == null)
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(ClientResources.InstantTimeSeriesDataSourceItemUnableToLoadTimeSeries, query.EntityId, this.EntityPropertyName));

            // The scope wraps every sample read below, so they all run with ScenarioId and a null
            // simulation; it is disposed after the converter returns.
            using (context.ChangeAsyncQueryOptionsScopeUsingSimulationOrScenario(null, this.ScenarioId))
            {
                double? value = null;
                // Stays Valid when no sample is found, so a missing value is reported as null with
                // Valid status.
                DataSampleValidityStatus validityStatus = DataSampleValidityStatus.Valid;

                Quantity quantity = timeSeries.Quantity;
                if (!String.IsNullOrWhiteSpace(this.OverridenQuantityName))
                {
                    // A named override replaces the series' own quantity, and this happens on both
                    // the instant and the aggregate path.
                    StandardQuantities standardQuantity = (StandardQuantities)Enum.Parse(typeof(StandardQuantities), this.OverridenQuantityName);
                    quantity = context.GetService<IQuantityService>().GetQuantity(standardQuantity);
                }

                if (this.Aggregation == AggregationFunction.None)
                {
                    var dataSample = await this.GetInstantDataSampleAsync(timeSeries, query.TimeContext.QueryTime).ConfigureAwait(false);

                    if (dataSample != null)
                    {
                        value = dataSample.Value;
                        // The instant path takes the sample's own status, while the aggregate path
                        // below merges the statuses of all samples in the interval.
                        validityStatus = dataSample.Status.GetValidityStatus(true);
                    }
                }
                else
                {
                    InfluxPeriodInterval interval = this.GetInterval(query);

                    var dataSamples = await this.GetIntervalDataSamplesAsync(timeSeries, interval.StartTime, interval.EndTime, query.TimeContext.QueryTime).ConfigureAwait(false);

                    // A null or empty sample array leaves value null instead of aggregating, which
                    // also keeps Average, Min and Max from throwing on an empty sequence.
                    if (dataSamples != null && dataSamples.Length > 0)
                    {
                        switch (this.Aggregation)
                        {
                            case AggregationFunction.Avg:
                                value = dataSamples.Average(d => d.Value);
                                break;
                            case AggregationFunction.Min:
                                value = dataSamples.Min(d => d.Value);
                                break;
                            case AggregationFunction.Max:
                                value = dataSamples.Max(d => d.Value);
                                break;
                            case AggregationFunction.Sum:
                                value = dataSamples.Sum(d => d.Value);
                                break;
                            case AggregationFunction.LastValue:
                                // Takes the last element in the order the series method returned,
                                // not the sample with the greatest time.
                                value = dataSamples.Last().Value;
                                break;
                            default:
                                throw new NotSupportedException(this.Aggregation.ToString());
                        }

                        validityStatus = dataSamples.GetMergedValidityStatus();
                    }
                }
                // Scale and offset are applied only when a value exists; a null value is passed
                // through unchanged.
                return context.GetService<ClientDoubleNamedValueConverter>().Convert(this.Name, value.HasValue ? (double?)(value.Value * this.DataScale + this.DataOffset) : null, quantity, validityStatus);
            }
        }

        /// <summary>
        /// Without a forecast period, the interval is the AggregationPeriod span containing the
        /// query time, computed in the local time zone and returned in UTC. With one, it runs from
        /// the query time forward; for example, query time 10:00 with a 6-hour span gives 10:00 to
        /// 16:00.
        /// </summary>
        private InfluxPeriodInterval GetInterval(WebNamedValuesQuery query)
        {
            if (!this.AggregationForecastPeriod.HasValue)
            {
                return this.AggregationPeriod.GetUtcIntervalUsingLocalTimeZone(query.TimeContext.QueryTime);
            }
            else
            {
                var start = query.TimeContext.QueryTime;
                var end = query.TimeContext.QueryTime;
                return new InfluxPeriodInterval(start, end.Add(this.AggregationForecastPeriod.Value));
            }
        }

        /// <summary>
        /// Hindcast is read the same way as Observed, and HindcastAndForecast the same way as Best;
        /// any other type throws.
        /// </summary>
        private async Task<DataSample<double>> GetInstantDataSampleAsync(ScalarTimeSeries timeSeries, DateTime queryTime)
        {
            switch (this.DataSamplesType)
            {
                case DataSamplesTypes.LastForecast:
                    return await this.GetLastForecast(timeSeries, queryTime, false);
                case DataSamplesTypes.PreciseForecast:
                    return await this.GetLastForecast(timeSeries, queryTime, true);
                case DataSamplesTypes.HindcastAndForecast:
                case DataSamplesTypes.Best:
                    return await this.GetBestSample(timeSeries, queryTime);
                case DataSamplesTypes.Hindcast:
                case DataSamplesTypes.Observed:
                    return await this.GetLastObserved(timeSeries, queryTime);
                default:
                    throw new NotSupportedException(this.DataSamplesType.ToString());
            }
        }

        /// <summary>
        /// Takes the last valid observed sample and a forecast anchored at the
        /// DateTimeExtensions.Max of the query time and that sample's time, then returns whichever
        /// has the later Time, with observed winning a tie. For example, observed at 09:00 and
        /// forecast at 11:00 returns the forecast; with the forecast at 08:00 the observed sample
        /// wins. Returns null when neither exists.
        /// </summary>
        private async Task<DataSample<double>> GetBestSample(ScalarTimeSeries timeSeries, DateTime queryTime)
        {
            var validlastObserved = await this.GetLastObserved(timeSeries, queryTime);
            var lastForecasted = await this.GetLastForecast(timeSeries, validlastObserved == null ? queryTime : DateTimeExtensions.Max(queryTime, validlastObserved.Time), false);

            if (validlastObserved == null && lastForecasted == null)
                return null;

            DateTime maxTime = new[] { validlastObserved, lastForecasted }.Where(sample => sample != null).Max(sample => sample.Time);

            if (validlastObserved != null && validlastObserved.Time == maxTime)
                return validlastObserved;

            return lastForecasted;
        }

        /// <summary>
        /// Looks back one day and then seven days from the query time for issued forecasts. In the
        /// first window that has any, it loads the last forecast's valid samples over that same
        /// window and returns the last non-missing one; when isPrecise is set, that sample must
        /// have a time exactly equal to the query time.
        /// </summary>
        private async Task<DataSample<double>> GetLastForecast(ScalarTimeSeries timeSeries, DateTime queryTime, bool isPrecise)
        {
            var intervals = new TimeSpan[]
            {
                TimeSpan.FromDays(1), TimeSpan.FromDays(7)
            };

            foreach (TimeSpan interval in intervals)
            {
                DateTime[] forecastDatesPeriod = (await timeSeries.GetForecastsAsync(new ForecastIntervalQuery(queryTime - interval, queryTime)).ConfigureAwait(false)).Select(f => f.Time).ToArray();

                if (forecastDatesPeriod.Length > 0)
                {
                    // Takes the last forecast time in the order GetForecastsAsync returned them.
                    var getDataLastDate = forecastDatesPeriod.Last();

                    var query = new IntervalTimeSeriesQuery(queryTime - interval, queryTime) { IsValid = true };
                    TimeSeriesForecastDataIntervalQuery forecastDataIntervalQuery = new TimeSeriesForecastDataIntervalQuery(getDataLastDate, query);
                    ForecastDataSamples<double> forecastDataSamples = await timeSeries.GetForecastDataSamplesAsync(forecastDataIntervalQuery).ConfigureAwait(false);

                    if (forecastDataSamples != null)
                    {
                        // LastOrDefault yields null when no sample qualifies, and that null is
                        // returned at once, so the seven-day window is not tried once forecast
                        // data was found.
                        var dataSamples = (isPrecise ? forecastDataSamples.DataSamples.Where(sample => sample.Time == queryTime) : forecastDataSamples.DataSamples).LastOrDefault(ds => ds.IsMissing == false);

                        return dataSamples;
                    }
                }
                else
                {
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// An instant query at the query time limited to valid, non-missing samples; the result may
        /// be null, which callers treat as no observation.
        /// </summary>
        private async Task<DataSample<double>> GetLastObserved(ScalarTimeSeries timeSeries, DateTime queryTime)
        {
            InstantTimeSeriesQuery query = new InstantTimeSeriesQuery(queryTime)
            {
                IsValid = true,
                IsMissing = false
            };

            return await timeSeries.GetDataSampleAsync(query);
        }

        /// <summary>
        /// Each type maps to its own series extension method. The query time is passed only to the
        /// forecast-based variants, which use it to choose forecasts; Hindcast and Observed read
        /// plain samples over the interval.
        /// </summary>
        private async Task<DataSample<double>[]> GetIntervalDataSamplesAsync(ScalarTimeSeries timeSeries, DateTime start, DateTime end, DateTime queryTime)
        {
            switch (this.DataSamplesType)
            {
                case DataSamplesTypes.LastForecast:
                    return await timeSeries.GetValidLastForecastDataSamplesAsync(start, end, queryTime, TimeSeriesExtensionQueryFlags.Empty).ConfigureAwait(false);
                case DataSamplesTypes.Best:
                    return await timeSeries.GetBestValidDataSamplesAsync(start, end, true, TimeSeriesExtensionQueryFlags.Empty).ConfigureAwait(false);
                case DataSamplesTypes.PreciseForecast:
                    return await timeSeries.GetValidForecastDataSamplesAsync(start, end, queryTime, TimeSeriesExtensionQueryFlags.Empty).ConfigureAwait(false);
                case DataSamplesTypes.Hindcast:
                case DataSamplesTypes.Observed:
                    return await timeSeries.GetDataSamplesAsync(start, end, false, TimeSeriesExtensionQueryFlags.Empty).ConfigureAwait(false);
                case DataSamplesTypes.HindcastAndForecast:
                    return await timeSeries.GetValidHindcastAndForecastDataSamplesAsync(start, end, queryTime, true, TimeSeriesExtensionQueryFlags.Empty).ConfigureAwait(false);
                default:
                    throw new NotSupportedException(this.DataSamplesType.ToString());
            }
        }

        /// <summary>
        /// Runs before members are filled, so members absent from the payload keep these defaults
        /// even when the constructor is not run; DataSamplesType is not reset here.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            this.Aggregation = AggregationFunction.Sum;
            this.DataScale = 1;
            this.DataOffset = 0;

            this.AggregationPeriod = InfluxPeriodSpan.FromDays(1);
        }

        /// <summary>
        /// Parses with the invariant culture so the stored text reads the same on any machine;
        /// blank text leaves the one-day default set in OnDeserializing.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (!String.IsNullOrWhiteSpace(this.serializedAggregationPeriod))
            {
                this.AggregationPeriod = InfluxPeriodSpan.Parse(this.serializedAggregationPeriod, CultureInfo.InvariantCulture);
                this.serializedAggregationPeriod = null;
            }
        }
    }
}
