/*
 * Turns each scalar time series from the inherited collection lookup into one named value. The
 * samples in the aggregation period around the query time are reduced with the configured
 * aggregation function, then scaled and offset. The deserializing callback sets defaults before
 * member values are read, so any member missing from the stream keeps its default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.Web.API.Abstractions.TimeSeries;

namespace FendaVia.Influx.Client
{
	public class InstantTimeSeriesCollectionDataSource : TimeSeriesCollectionDataSource, INamedValueDataSource
	{
		public async Task<IEnumerable<ClientNamedValue>> GetDataAsync(IInfluxDataSourceContext context, WebNamedValuesQuery query)
		{
			var timeSeries = this.GetScalarTimeSeries(context, query);

			var results = new List<ClientDoubleNamedValue>();

			foreach (var t in timeSeries)
			{
				InfluxEntity entity = t.Item1;
				ScalarTimeSeries timeSeries2 = t.Item2;

				double value = 0;

				// The period comes from the aggregation period and the query time, resolved in the
				// local time zone and expressed in UTC, so it is the same for every series.
				InfluxPeriodInterval period = this.AggregationPeriod.GetUtcIntervalUsingLocalTimeZone(query.TimeContext.QueryTime);
				var data = await timeSeries2.GetValidDataSamplesAsync( period.StartTime, period.EndTime)
					.ConfigureAwait(false);
				// With no samples the value stays 0, so the result is just DataOffset and is still
				// marked Valid.
				if (data.Length > 0)
				{
					switch (this.Aggregation)
					{
						case AggregationFunction.Avg:
							value = data.Average(d => d.Value);
							break;
						case AggregationFunction.Min:
							value = data.Min(d => d.Value);
							break;
						case AggregationFunction.Max:
							value = data.Max(d => d.Value);
							break;
						case AggregationFunction.Sum:
							value = data.Sum(d => d.Value);
							break;
						case AggregationFunction.None:
							// None takes the value of the last sample in the returned array.
							value = data.Last().Value;
							break;
						default:
							throw new NotSupportedException(this.Aggregation.ToString());
					}
				}

				// A linear conversion: a value of 20 with DataScale 1.8 and DataOffset 32 gives
				// 68.
				var converted = value * this.DataScale + this.DataOffset;
				// The entity's string form becomes the name of the value.
				var identifier = entity.ToString();
				results.Add(new ClientDoubleNamedValue(new DoubleNamedValue(identifier, converted, null), timeSeries2.Quantity, DataSampleValidityStatus.Valid));
			}
			return results;
		}

		[OnDeserializing]
		private void OnDeserializing(StreamingContext context)
		{
			this.Aggregation = AggregationFunction.None;
			this.DataSamplesType = DataSamplesTypes.Observed;
			this.DataScale = 1.0;
			this.DataOffset = 0.0;
		}
	}
}
