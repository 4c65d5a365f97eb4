/*
 * Defines a piezometer sensor shaped like LevelMeter but without its type or hydraulic indicator.
 * Recency is judged from the height series, and validation runs the same combined check on six
 * level, height and model references. The details chart is filled with rain, level, height and
 * fault data in that order.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace FendaVia.Influx.Entities
{
	[DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
	[LocalizableDisplayName(typeof(EntitiesResources), "PiezoMeter")]
	public class PiezoMeter : SensorWithLevel
	{
		#region Overrides

		public override bool HasRecentData(DateTime time)
		{
			// Only HeightTimeSeries decides recency; the level series is ignored.
			return InstantDisplayValidity.HasRecentData(time, HeightTimeSeries);
		}

		protected override void OnValidate(IObjectValidationContext context)
		{
			base.OnValidate(context);

			context.CheckIfOneEntityReferenceIsNotNull(this,
				LevelTimeSeriesReference,
				HeightTimeSeriesReference,
				ModelLevelReferencedTimeSeriesReference, ModelLevelEmbeddedTimeSeriesReference,
				ModelHeightReferencedTimeSeriesReference, ModelHeightEmbeddedTimeSeriesReference);
		}

		protected override void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
		{
			base.PopulateClientEntityDetails(context, details);

			// Each chained call writes to the same main chart, in the order rain, level, height
			// and fault.
			this
				.PopulateClientEntityDetailsWithRain(details.MainChart)
				.PopulateClientEntityDetailsWithLevel(details.MainChart)
				.PopulateClientEntityDetailsWithHeight(details.MainChart)
				.PopulateClientEntityDetailsWithFault(details.MainChart);
		}

		#endregion
	}
}
