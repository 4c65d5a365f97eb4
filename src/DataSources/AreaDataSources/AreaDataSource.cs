/*
 * Produces colour-mapped area data. GetData turns the web query into a sample query with times
 * rounded to seconds and the inherited sampling settings. It then maps each requested area id to
 * one scalar time series, loads samples per area, and derives a legend scale from those samples.
 * All series must share one quantity, which also supplies the default extrema for the scale.
 */
using FendaVia.Influx.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.DataServices;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Users;

namespace FendaVia.Influx.DataSources.AreaDataSources
{
	[DataContract(Name = "AreaDataSource", Namespace = "http://schemas.vendor.example/influx/1.0.0")]
	public class AreaDataSource : RasterDataSourceBase
	{
		[DataMember]
		public string DataSourceTypeName => GetType().Name;

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string PropertyName { get; set; }

		public virtual AreaResult GetData(IExtendedFormattedDataSampleConverter dataSampleConverter, IExecutionEntityStore entityStore, WebAreaQuery query)
		{
			var dataQuery = new ClientDataSampleQuery
			{
				StartTime = query.StartTime.RoundToSeconds(),
				EndTime = query.EndTime.RoundToSeconds(),
				ForecastTime = query.TimeContext.QueryTime.RoundToSeconds(),
				DataSamplesType = DataSamplesType,
				Aggregation = Aggregation,
				AggregationPeriod = AggregationPeriod,
				DataScale = DataScale,
				DataOffset = DataOffset
			};

			var allTimeSeries = GetTimeSeries(entityStore, query.AreasIds);
			// Null when no area resolved to a series; throws NotSupportedException if the
			// quantities differ.
			var quantity = GetTimeSeriesQuantity(allTimeSeries.Select(s => s.Value));
			var samples = GetSamples(allTimeSeries, dataQuery, dataSampleConverter);
			var colorizerScale = GetColorizerScale(entityStore, samples, quantity);

			return new AreaResult(colorizerScale, samples.ToArray());
		}

		private static Quantity GetTimeSeriesQuantity(IEnumerable<ScalarTimeSeries> allTimeSeries)
		{
			if (!allTimeSeries.Any())
				return null;

			var referenceQuantity = allTimeSeries.First().Quantity;

			// Compares quantity Ids, so a series with no quantity matches only when the first one
			// has none either; quantities A, A, B throw.
			if (!allTimeSeries.All(s => s.Quantity?.Id == referenceQuantity?.Id))
				throw new NotSupportedException("All the timeseries do not share the same quantity");

			return referenceQuantity;
		}

		private RasterImageScale GetColorizerScale(IExecutionEntityStore entityStore, List<AreaSample> samples, Quantity quantity)
		{
			NumericalExtrema extrema = GetDefaultExtrema(quantity);

			// With AutoRange, the quantity's default extrema are replaced by extrema computed from
			// the sample values of all areas taken together.
			if (AutoRange)
			{
				var values = samples
					.SelectMany(e => e.Samples)
					.SelectNonNull(sample => sample.Value.Value);

				extrema = extrema.FromValues(values);
			}

			var colorScale = entityStore.Entities.GetColorScaleOrRainbow(ColorModelName);
			var colorizer = ColorizerInterpoler.Create(DiscreteScale, IsLogarithmic, ReverseScale, colorScale);
			return colorizer.WithExtrema(extrema).GetLegendScale();
		}

		private List<AreaSample> GetSamples(Dictionary<Guid, ScalarTimeSeries> series, ClientDataSampleQuery dataQuery, IExtendedFormattedDataSampleConverter dataSampleConverter)
		{
			var areas = new List<AreaSample>();
			foreach (var timeseries in series)
			{
				var samples = ClientDataLoader.GetDataSamples(dataQuery, timeseries.Value, dataSampleConverter, true).ToArray();
				areas.Add(new AreaSample(timeseries.Key, samples));
			}
			return areas;
		}

		private Dictionary<Guid, ScalarTimeSeries> GetTimeSeries(IExecutionEntityStore entityStore, string[] areasIds)
		{
			var series = new Dictionary<Guid, ScalarTimeSeries>();

			foreach (string areaId in areasIds)
			{
				Guid id;
				// Ids that are not Guids, or that do not resolve to an InfluxEntity, are skipped
				// without error.
				if (!Guid.TryParse(areaId, out id))
				{
					continue;
				}

				var doubleArea = entityStore.GetEntity(id) as InfluxEntity;
				if (doubleArea == null)
					continue;

				// The literal text EntityId in PropertyName is replaced by the area's id, so
				// Depth_EntityId becomes Depth_ followed by the hyphenated Guid.
				string propertyName = this.PropertyName?.Replace("EntityId", doubleArea.Id.ToString());
				var timeSeries = doubleArea.GetScalarTimeSeriesByPropertyName(propertyName);
				if (timeSeries != null)
				{
					// A repeated area id makes Dictionary.Add throw ArgumentException.
					series.Add(id, timeSeries);
				}
			}

			return series;
		}
	}
}
