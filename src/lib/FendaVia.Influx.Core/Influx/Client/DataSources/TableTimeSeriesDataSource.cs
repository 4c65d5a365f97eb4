/*
 * Serves an area query from a table time series. The table attached to the parent entity is loaded
 * for the query interval, and each row is split into an entity GUID and a number. The numbers are
 * regrouped and aggregated per GUID, and each group becomes an AreaSample. A color legend scale is
 * then built from the quantity defaults or, with AutoRange, from the loaded values.
 */
using FendaVia.Influx.DataSources.AreaDataSources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.DataServices;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Users;
using static System.String;

namespace FendaVia.Influx.Client
{
	// ReSharper disable once InconsistentNamingMissingAlias
	[DataContract(Name = "TableTimeSeriesDataSource", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
	public class TableTimeSeriesDataSource : AreaDataSource
	{
		#region Métadonnées

		public int? SimulationId { get; set; }

		#endregion

		#region Méthodes publiques

		public override AreaResult GetData(IExtendedFormattedDataSampleConverter dataSampleConverter, IExecutionEntityStore entityStore, WebAreaQuery query)
		{
			// Start, end and forecast times are rounded to seconds; aggregation, scaling and
			// sample type come from this source's settings.
			var dataQuery = new ClientDataSampleQuery
			{
				StartTime = query.StartTime.RoundToSeconds(),
				EndTime = query.EndTime.RoundToSeconds(),
				ForecastTime = query.TimeContext.QueryTime.RoundToSeconds(),
				DataSamplesType = DataSamplesType,
				Aggregation = Aggregation,
				AggregationPeriod = AggregationPeriod,
				DataScale = DataScale,
				DataOffset = DataOffset,
			};

			var tableTimeSeries = this.GetTimeSeries(entityStore, query.ParentId);

			// GetTimeSeries returns null when ParentId is not a GUID, when the entity is not an
			// InfluxEntity, or when it has no table tagged with PropertyName; all three cases end
			// here.
			if (tableTimeSeries == null)
			{
				throw new NotFoundException("TableTimeSeries with ID '" + query.ParentId + "' not found.");
			}
			
			var samples = new List<AreaSample>();

			using (InfluxAsyncQueryOptions.Capture())
			{
				// The simulation is set only when SimulationId has a value, and it is set inside
				// the Capture scope before any samples are loaded.
				if (this.SimulationId.HasValue)
				{
					InfluxAsyncQueryOptions.SetSimulation(this.SimulationId); // set data source simulation
				}

				samples = this.GetSamples(tableTimeSeries, dataQuery);
			}

			var timeSeriesQuantity = tableTimeSeries.Quantity;
			var scale = this.GetColorizerScale(entityStore, samples, timeSeriesQuantity);

			return new AreaResult(scale,samples.ToArray());
		}

		private List<AreaSample> GetSamples(TableTimeSeries serie, ClientDataSampleQuery dataQuery)
		{
			var samples = new List<AreaSample>();
			var tableData = ClientDataLoader.GetDataSamples(dataQuery, serie, true).ToArray();
			var convertedTableData = this.ConvertToDoubleDataSample(tableData, dataQuery);
			
			// AreaSamples follow the enumeration order of the per-GUID dictionary, and every
			// sample is formatted with the table series quantity.
			foreach (var zone in convertedTableData)
			{
				samples.Add(new AreaSample(zone.Key, zone.Value.Select(x => new ClientDoubleDataSample(x, serie.Quantity)).ToArray()));
			}

			return samples;
		}

		private TableTimeSeries GetTimeSeries(IExecutionEntityStore entityStore, string areaId)
		{
			if (Guid.TryParse(areaId, out var entityId))
			{
				var entity = entityStore.GetEntity(entityId) as InfluxEntity;
				return entity?.GetTableTimeSeriesByTag(PropertyName);
			}

			return null;
		}

		private RasterImageScale GetColorizerScale(IExecutionEntityStore entityStore, List<AreaSample> samples, Quantity quantity)
		{
			var extrema = this.GetDefaultExtrema(quantity);
			var colorScale = entityStore.Entities.GetColorScaleOrRainbow(this.ColorModelName);

			// With AutoRange, the extrema are rebuilt from every non-null value across all areas;
			// with no areas, the quantity defaults stay.
			if (this.AutoRange && samples.Count > 0)
			{
				var allValues = samples.SelectMany(e => e.Samples).SelectNonNull(sample => sample.Value.Value);
				extrema = extrema.FromValues(allValues);
			}

			RasterImageScale scaleRange = ColorizerInterpoler.Create(this.DiscreteScale, this.IsLogarithmic, this.ReverseScale, colorScale)
				.WithExtrema(extrema).GetLegendScale();

			return scaleRange;
		}

		private Dictionary<Guid, List<DataSample<double>>> ConvertToDoubleDataSample(DataSample<TableField>[] data, ClientDataSampleQuery query)
		{
			Dictionary<Guid, List<DataSample<double>>> convertedTableData = new Dictionary<Guid, List<DataSample<double>>>();

			foreach (var dataSample in data)
			{
				foreach (var rowData in dataSample.Value.Rows)
				{
					// Rows with fewer than two columns are skipped; column 0 must hold a GUID and
					// column 1 a number.
					if (rowData.ColumnRawData.Length >= 2)
					{
						// The value is converted before the GUID check, so a non-numeric second
						// column throws FormatException even on rows whose GUID would be rejected.
						var dataSampleValue = Convert.ToDouble(rowData.ColumnRawData[1].ToString());
						if (Guid.TryParse(rowData.ColumnRawData[0].ToString(), out var guid))
						{
							var doubleDataSample = DataSampleHelper.CreateRaw<double>(dataSample.Time, dataSampleValue, true);
							// Samples for a GUID are appended in input order; for example, rows
							// for the same GUID at 10:00 and 11:00 build one list of two samples.
							convertedTableData.TryGetValue(guid , out var rowDoubleDataSampleList);
							if (rowDoubleDataSampleList == null)
							{
								rowDoubleDataSampleList = new List<DataSample<double>>();
								convertedTableData.Add(guid, rowDoubleDataSampleList);
							}

							rowDoubleDataSampleList.Add(doubleDataSample);
						}
					}
				}
			}

			// Each GUID's raw list is then aggregated with the query's aggregation settings.
			return convertedTableData.ToDictionary(kv => kv.Key, kv => ClientDataLoader.AggregateDataSamples(kv.Value.ToArray(), query).ToList());
		}

		#endregion
	}
}
