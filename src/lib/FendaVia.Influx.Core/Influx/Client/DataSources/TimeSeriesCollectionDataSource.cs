/*
 * Gathers scalar time series from the entities under a query's entity and returns one result per
 * entity that has the chosen series. Entities are either the direct children or all descendants in
 * the default hierarchy, filtered to the CLR type of the configured entity type. Each series found
 * is wrapped in a per-series data source that copies this source's sample type, aggregation,
 * scaling and time shift. Settings are saved to XML attributes and read back from them, while data
 * contract serialization uses the callbacks below, with the aggregation period carried as an
 * invariant-culture string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client.DataSources;
using FendaVia.Em2s;
using FendaVia.Influx.Hierarchies;
using ScalarDataSource = Lordetro.Em2s.Application.TimeSeries.ScalarDataSource;

namespace FendaVia.Influx.Client
{
	public class TimeSeriesCollectionDataSource : DataSource, ICollectionDataSource
	{
		/// <summary>
		/// Defaults are direct children only, no aggregation, observed samples, a one-hour period,
		/// no time shift, and an identity transform with scale 1 and offset 0.
		/// </summary>
		public TimeSeriesCollectionDataSource()
		{
			IncludeAllDescendants = false;
			Aggregation = AggregationFunction.None;
			DataSamplesType = DataSamplesTypes.Observed;
			AggregationPeriod = InfluxPeriodSpan.FromHours(1);
			TimeShift = TimeSpan.Zero;
			DataOffset = 0;
			DataScale = 1;
		}
		
		#region Metadonnées

		public bool IncludeAllDescendants { get; set; }

		public string ChildrenEntityTypeName { get; set; }

		public string TimeSeriesPropertyName { get; set; }

		public DataSamplesTypes DataSamplesType { get; set; }

		public AggregationFunction Aggregation { get; set; }

		public InfluxPeriodSpan AggregationPeriod { get; set; }

		public double DataScale { get; set; }

		public double DataOffset { get; set; }

		public TimeSpan TimeShift { get; set; }

		#endregion

		#region Méthodes publiques

		public TimeSeriesCollectionResultItem[] GetData(IInfluxDataSourceContext context, WebDataQuery query)
		{
			var timeSeriesInformations = this.GetScalarTimeSeries(context, query);
			var timeSeriesResultItems = new List<TimeSeriesCollectionResultItem>();
			
			foreach (var timeSeriesInformation in timeSeriesInformations)
			{
				var entity = timeSeriesInformation.Item1;
				var timeSeries = timeSeriesInformation.Item2;
				
				// AggregationPeriod is converted to a TimeSpan here because the per-series source
				// takes a TimeSpan.
				var source = new UDScalarTimeSeriesDataSource(timeSeries)
				{
					DataSamplesType = this.DataSamplesType,
					Aggregation = this.Aggregation,
					AggregationPeriod = this.AggregationPeriod.ToTimeSpan(),
					DataScale = this.DataScale,
					DataOffset = this.DataOffset,
					TimeShift = this.TimeShift
				};
				
				var details = new TimeSeriesDetails(new ClientTimeSeriesInformation(timeSeries), source);
				
				timeSeriesResultItems.Add(new TimeSeriesCollectionResultItem(entity, details));
			}

			return timeSeriesResultItems.ToArray();
		}

		protected override void SerializeConfiguration(XElement configuration)
		{
			// The base attributes are written first; the attribute names here must match those
			// read in DeserializeConfiguration.
			base.SerializeConfiguration(configuration);
			configuration.AddAttribute("ChildrenEntityTypeName", this.ChildrenEntityTypeName);
			configuration.AddAttribute("IncludeAllDescendants", this.IncludeAllDescendants);
			configuration.AddAttribute("TimeSeriesPropertyName", this.TimeSeriesPropertyName);
			configuration.AddAttribute("DataSamplesType", this.DataSamplesType);
			configuration.AddAttribute("Aggregation", this.Aggregation);
			configuration.AddAttribute("AggregationPeriod", this.AggregationPeriod);
			configuration.AddAttribute("DataScale", this.DataScale);
			configuration.AddAttribute("DataOffset", this.DataOffset);
			configuration.AddAttribute("TimeShift", this.TimeShift);
		}

		protected override void DeserializeConfiguration(XElement configuration)
		{
			base.DeserializeConfiguration(configuration);
			this.ChildrenEntityTypeName = configuration.GetStringAttribute("ChildrenEntityTypeName");
			// Missing attributes fall back to false, a one-day aggregation period, scale 1 and
			// offset 0; TimeShift is read as seconds.
			this.IncludeAllDescendants = configuration.GetBooleanAttribute("IncludeAllDescendants", false);
			this.TimeSeriesPropertyName = configuration.GetStringAttribute("TimeSeriesPropertyName");
			this.DataSamplesType = configuration.GetEnumValue<DataSamplesTypes>("DataSamplesType");
			this.Aggregation = configuration.GetEnumValue<AggregationFunction>("Aggregation");
			this.AggregationPeriod = configuration.GetPeriodSpanAttribute("AggregationPeriod", InfluxPeriodSpan.FromDays(1));
			this.TimeShift = TimeSpan.FromSeconds(configuration.GetDoubleAttribute("TimeShift").Value);
			this.DataScale = configuration.GetDoubleAttribute("DataScale", 1);
			this.DataOffset = configuration.GetDoubleAttribute("DataOffset", 0);
		}

		/// <summary>
		/// Data contract deserialization does not run the constructor, so this sets the defaults
		/// that absent members would otherwise leave at their zero values.
		/// </summary>
		[OnDeserializing]
		void OnDeserializing(StreamingContext context)
		{
			this.Aggregation = AggregationFunction.None;
			this.DataSamplesType = DataSamplesTypes.Observed;
			this.DataScale = 1;
			this.DataOffset = 0;
		}
		
		public Tuple<InfluxEntity, ScalarTimeSeries>[] GetScalarTimeSeries(IInfluxDataSourceContext context, WebDataQueryBase query)
		{
			// A missing EntityId throws ArgumentNullException here, so the later EntityId.Value
			// reads always have a value.
			query.CheckNodeEntityIdNotNull();
			var modelMetadata = context.GetService<IModelMetadata>();
			var result = new List<Tuple<InfluxEntity, ScalarTimeSeries>>();
			var metadata = GetEntityMetadata(modelMetadata, this.ChildrenEntityTypeName);
			
			List<InfluxEntity> entities;
			// IncludeAllDescendants widens the search from direct children to every descendant; in
			// both cases only entities of the metadata's CLR type are kept.
			if (IncludeAllDescendants)
			{
				entities = context.HierarchyService.GetDescendantsUsingDefaultHierarchy(query.EntityId.Value).AsQueryable().DynamicOfType(metadata.ClrType).Cast<InfluxEntity>().ToList();
			}
			else
			{
				entities = context.HierarchyService.GetChildrenEntitiesUsingDefaultHierarchy(query.EntityId.Value).AsQueryable().DynamicOfType(metadata.ClrType).Cast<InfluxEntity>().ToList();
			}
			
			foreach (var entity in entities)
			{
				var timeSeries = entity.GetScalarTimeSeriesByPropertyName(this.TimeSeriesPropertyName);
				// Entities without a scalar series under TimeSeriesPropertyName are left out, so
				// the result may be shorter than the entity list, or empty.
				if (timeSeries != null)
				{
					result.Add(new Tuple<InfluxEntity, ScalarTimeSeries>(entity, timeSeries));
				}
			}

			return result.ToArray();
		}

		/// <summary>
		/// Data contract form of AggregationPeriod; it is filled only during serialization and
		/// cleared once it has been parsed.
		/// </summary>
		[DataMember(Name = "aggregationPeriod")]
		string serializedAggregationPeriod;

		[OnSerializing]
		void OnSerializing(StreamingContext context)
		{
			this.serializedAggregationPeriod = this.AggregationPeriod.ToString(CultureInfo.InvariantCulture);
		}

		[OnDeserialized]
		void OnDeserialized(StreamingContext context)
		{
			// A blank or absent string leaves AggregationPeriod unchanged; otherwise it is parsed
			// with the invariant culture, matching how OnSerializing wrote it.
			if (!string.IsNullOrWhiteSpace(this.serializedAggregationPeriod))
			{
				this.AggregationPeriod = InfluxPeriodSpan.Parse(this.serializedAggregationPeriod, CultureInfo.InvariantCulture);
				this.serializedAggregationPeriod = null;
			}
		}
		
		#endregion
	}
	
	// ReSharper disable once InconsistentNamingMissingAlias
	public class TimeSeriesDetails
	{
		/// <summary>
		/// Pairs the client-facing description of a series with the data source that reads it; both
		/// are fixed at construction.
		/// </summary>
		public TimeSeriesDetails(ClientTimeSeriesInformation timeSeriesInformation, Lordetro.Em2s.Application.TimeSeries.ScalarDataSource dataSource)
		{
			this.TimeSeriesInformation = timeSeriesInformation;
			this.DataSource = dataSource;
		}
		
		#region Métadonnées

		public ClientTimeSeriesInformation TimeSeriesInformation { get; private set; }

		public Lordetro.Em2s.Application.TimeSeries.ScalarDataSource DataSource { get; private set; }

		#endregion
	}
}
