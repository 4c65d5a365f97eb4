/*
 * Describes one measure of a monitoring station, with persisted references to value, indicator and
 * model series and a list of thresholds. Public properties read and write each reference's
 * Instance, while the references are what is serialized. Saving renames the value series after the
 * measure, and validation requires only the value reference. MonitoringStation reads the value and
 * model series and the thresholds to build its tooltips and chart.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Events;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
	[DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
	[LocalizableDisplayName(typeof(EntitiesResources), "MonitoringStationMeasure")]
	public class MonitoringStationMeasure : PlantEntity
	{
		public MonitoringStationMeasure()
		{
			IndicatorTimeSeriesReference = new ScalarTimeSeriesReference(true);
			ValueTimeSeriesReference = new ScalarTimeSeriesReference(true);
			// Unlike the value and indicator references, the model reference is built without the
			// true argument.
			ModelTimeSeriesReference = new ScalarTimeSeriesReference();

			MeasureThresholds = new Collection<MeasureThreshold>();
		}

		#region Properties

		public ScalarTimeSeries ValueTimeSeries
		{
			get => ValueTimeSeriesReference.Instance;
			set => ValueTimeSeriesReference.Instance = value;
		}

		public ScalarTimeSeries IndicatorTimeSeries
		{
			get => IndicatorTimeSeriesReference.Instance;
			set => IndicatorTimeSeriesReference.Instance = value;
		}

		/// <summary>
		/// MonitoringStation draws this series in both model and forecast styles.
		/// </summary>
		[ShowTimeSeriesInHierarchy]
		public ScalarTimeSeries ModelTimeSeries
		{
			get => ModelTimeSeriesReference.Instance;
			set => ModelTimeSeriesReference.Instance = value;
		}

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), "MeasureThresholds")]
		public Collection<MeasureThreshold> MeasureThresholds { get; set; }

		#endregion

		#region Private Properties

		/// <summary>
		/// Série temporelle de la valeur de la mesure.
		/// </summary>
		[ConfigurationPersistable]
		[DataMember(Name = "ValueTimeSeries")]
		[LocalizableDisplayName(typeof(EntitiesResources
			), "ValueTimeSeries")]
		protected ScalarTimeSeriesReference ValueTimeSeriesReference { get; set; }

		/// <summary>
		/// Série temporelle indicatrice de l'état de fonctionnement de la station de mesure/redistribution.
		/// </summary>
		[ConfigurationPersistable]
		[DataMember(Name = "IndicatorTimeSeries")]
		[LocalizableDisplayName(typeof(EntitiesResources), "IndicatorTimeSeries")]
		protected ScalarTimeSeriesReference IndicatorTimeSeriesReference { get; set; }

		/// <summary>
		/// Série temporelle du modèle affiché en appui de la valeur de la mesure.
		/// </summary>
		[ConfigurationPersistable]
		[DataMember(Name = "ModelTimeSeries")]
		[LocalizableDisplayName(typeof(EntitiesResources), "ModelTimeSeries")]
		protected ScalarTimeSeriesReference ModelTimeSeriesReference { get; set; }

		#endregion

		#region Overrides

		protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
		{
			base.OnSaveInfluxEntity(context);

			// Precondition: ValueTimeSeries is set, since its Name is assigned directly.
			// MonitoringStation orders chart series by this name.
			ValueTimeSeries.Name = Name;
		}

		protected override void OnValidate(IObjectValidationContext context)
		{
			base.OnValidate(context);

			// Indicator and model references may stay empty; only the value reference is checked.
			context.CheckEntityReferenceIsNotNull(this, ValueTimeSeriesReference);
		}

		#endregion
	}
}
