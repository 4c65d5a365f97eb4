/*
 * Defines a level-measuring sensor that persists a calculation type and a reference to a hydraulic
 * indicator series, which is read and written through the reference's Instance. Its overrides
 * judge recency from the height series alone and run one combined check over six level, height and
 * model references during validation. On save they attach fault validation to the level and height
 * series. For the details view they add rain, level, height and fault data to the main chart.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
	[DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
	[LocalizableDisplayName(typeof(EntitiesResources), "LevelMeter")]
	public class LevelMeter : SensorWithLevel
	{
		public LevelMeter()
		{
			// Creating the reference here lets a meter built through this constructor use
			// HydraulicIndicatorTimeSeries without a null reference.
			HydraulicIndicatorReference = new ScalarTimeSeriesReference(true);
		}

		#region Properties

		/// <summary>
		/// This facade is not serialized; persistence goes through the private
		/// HydraulicIndicatorReference.
		/// </summary>
		public ScalarTimeSeries HydraulicIndicatorTimeSeries
		{
			get => HydraulicIndicatorReference.Instance;

			set => HydraulicIndicatorReference.Instance = value;
		}

		/// <summary>
		/// Fonction de calcul de hauteur.
		/// </summary>
		[DataMember(Name = "LevelMeterType")]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), "SensorWithLevelType")] 
		public SensorWithLevelType Type { get; set; }

		#endregion

		#region Private Properties

		/// <summary>
		/// Série temporelle indicatrice de la fonction hydraulique qui nécessite l'échelle.
		/// </summary>
		[DataMember(Name = "HydraulicIndicatorTimeSeries")]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), "HydraulicIndicator")]
		private ScalarTimeSeriesReference HydraulicIndicatorReference { get; set; }

		#endregion

		#region Overrides

		public override bool HasRecentData(System.DateTime time)
		{
			// Recency looks only at HeightTimeSeries, even when a level series is also configured.
			return InstantDisplayValidity.HasRecentData(time, HeightTimeSeries);
		}

		protected override void OnValidate(IObjectValidationContext context)
		{
			base.OnValidate(context);

			// The six references are checked in one call rather than one by one, so whether the
			// meter passes is decided jointly by CheckIfOneEntityReferenceIsNotNull.
			context.CheckIfOneEntityReferenceIsNotNull(this,
				LevelTimeSeriesReference,
				HeightTimeSeriesReference,
				ModelLevelReferencedTimeSeriesReference, ModelLevelEmbeddedTimeSeriesReference,
				ModelHeightReferencedTimeSeriesReference, ModelHeightEmbeddedTimeSeriesReference);
		}

		protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
		{
			base.OnSaveInfluxEntity(context);

			// The fault validators are added after the base save logic has run, one for the level
			// series and one for the height series.
			AddFaultToTimeSeriesValidator(LevelTimeSeries);

			AddFaultToTimeSeriesValidator(HeightTimeSeries);
		}

		protected override void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
		{
			base.PopulateClientEntityDetails(context, details);
		
			// Each call in the chain writes to the same main chart, in the order rain, level,
			// height and fault.
			this
				.PopulateClientEntityDetailsWithRain(details.MainChart)
				.PopulateClientEntityDetailsWithLevel(details.MainChart)
				.PopulateClientEntityDetailsWithHeight(details.MainChart)
				.PopulateClientEntityDetailsWithFault(details.MainChart);
		}

		#endregion
	}
}
