/*
 * Describes a weather-station sensor that links eight time series, saves those links as
 * configuration, checks whether fresh data is present and lays out its client charts. Each public
 * series property reads and writes the Instance of a private reference object. The private
 * references carry the serialization and configuration attributes and are stored under the public
 * property names. Recent-data checks and chart building both go through the public properties, so
 * they see whatever the references currently hold.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using System;
using System.Runtime.Serialization;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Entities
{
	/// <summary>
	/// Weather station
	/// </summary>
	[DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
	[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.WeatherStation))]
	public class WeatherStation : Sensor
	{
		/// <summary>
		/// Temperature time series.
		/// </summary>
		public ScalarTimeSeries TemperatureTimeSeries
		{
			// Like every series property here, this is only a view over a private reference
			// created in the constructor; the stored and serialized link lives in that reference.
			get => TemperatureTimeSeriesReference.Instance;
			set => TemperatureTimeSeriesReference.Instance = value;
		}

		/// <summary>
		/// Humidity time series.
		/// </summary>
		public ScalarTimeSeries HumidityTimeSeries
		{
			get => HumidityTimeSeriesReference.Instance;
			set => HumidityTimeSeriesReference.Instance = value;
		}

		/// <summary>
		/// Solar radiation time series.
		/// </summary>
		public ScalarTimeSeries SolarRadiationTimeSeries
		{
			get => SolarRadiationTimeSeriesReference.Instance;
			set => SolarRadiationTimeSeriesReference.Instance = value;
		}

		/// <summary>
		/// Precipitation time series.
		/// </summary>
		public ScalarTimeSeries PrecipitationTimeSeries
		{
			get => PrecipitationTimeSeriesReference.Instance;
			set => PrecipitationTimeSeriesReference.Instance = value;
		}

		/// <summary>
		/// Weather type time series. Numeric identifier that allows to determine the type of weather.
		/// </summary>
		public ScalarTimeSeries WeatherTypeTimeSeries
		{
			get => WeatherTypeTimeSeriesReference.Instance;
			set => WeatherTypeTimeSeriesReference.Instance = value;
		}

		/// <summary>
		/// Barometric pressure time series.
		/// </summary>
		public ScalarTimeSeries BarometricPressureTimeSeries
		{
			get => BarometricPressureTimeSeriesReference.Instance;
			set => BarometricPressureTimeSeriesReference.Instance = value;
		}

		/// <summary>
		/// Wind speed time series.
		/// </summary>
		public ScalarTimeSeries WindSpeedTimeSeries
		{
			get => WindSpeedTimeSeriesReference.Instance;
			set => WindSpeedTimeSeriesReference.Instance = value;
		}

		/// <summary>
		/// Wind direction time series. East and north vector (m/s).
		/// </summary>
		public Vector2DTimeSeries WindDirectionTimeSeries
		{
			// This one holds a two-component series through a generic EntityReference. It is
			// neither checked by HasRecentData nor added to any chart in this class.
			get => WindDirectionTimeSeriesReference.Instance;
			set => WindDirectionTimeSeriesReference.Instance = value;
		}

		/// <summary>
		/// DataMember stores this private reference under the public name TemperatureTimeSeries, so
		/// the persisted contract matches the wrapper property. The quantity attribute declares the
		/// standard temperature quantity for the link.
		/// </summary>
		[DataMember(Name = nameof(TemperatureTimeSeries))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.TemperatureTimeSeries))]
		[StandardInfluxQuantity(StandardQuantities.Temperature)]
		private ScalarTimeSeriesReference TemperatureTimeSeriesReference { get; set; }


		[DataMember(Name = nameof(HumidityTimeSeries))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.HumidityTimeSeries))]
		[StandardInfluxQuantity(StandardQuantities.Percent)]
		private ScalarTimeSeriesReference HumidityTimeSeriesReference { get; set; }


		/// <summary>
		/// Solar radiation, weather type, barometric pressure and wind speed declare no standard
		/// quantity, unlike temperature, humidity and precipitation.
		/// </summary>
		[DataMember(Name = nameof(SolarRadiationTimeSeries))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.SolarRadiationTimeSeries))]
		private ScalarTimeSeriesReference SolarRadiationTimeSeriesReference { get; set; }


		[DataMember(Name = nameof(PrecipitationTimeSeries))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PrecipitationTimeSeries))]
		[StandardInfluxQuantity(StandardQuantities.Precipitation)]
		private ScalarTimeSeriesReference PrecipitationTimeSeriesReference { get; set; }


		[DataMember(Name = nameof(WeatherTypeTimeSeries))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.WeatherTypeTimeSeries))]
		private ScalarTimeSeriesReference WeatherTypeTimeSeriesReference { get; set; }


		[DataMember(Name = nameof(BarometricPressureTimeSeries))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.BarometricPressureTimeSeries))]
		private ScalarTimeSeriesReference BarometricPressureTimeSeriesReference { get; set; }


		[DataMember(Name = nameof(WindSpeedTimeSeries))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.WindSpeedTimeSeries))]
		private ScalarTimeSeriesReference WindSpeedTimeSeriesReference { get; set; }


		[DataMember(Name = nameof(WindDirectionTimeSeries))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.WindDirectionTimeSeries))]
		private EntityReference<Vector2DTimeSeries> WindDirectionTimeSeriesReference { get; set; }

		/// <summary>
		/// The public accessors call Instance on the references without a null check, so all eight
		/// references are built here, each with the same constructor argument.
		/// </summary>
		public WeatherStation()
		{
			TemperatureTimeSeriesReference = new ScalarTimeSeriesReference(true);
			HumidityTimeSeriesReference = new ScalarTimeSeriesReference(true);
			SolarRadiationTimeSeriesReference = new ScalarTimeSeriesReference(true);
			PrecipitationTimeSeriesReference = new ScalarTimeSeriesReference(true);
			WeatherTypeTimeSeriesReference = new ScalarTimeSeriesReference(true);
			BarometricPressureTimeSeriesReference = new ScalarTimeSeriesReference(true);
			WindSpeedTimeSeriesReference = new ScalarTimeSeriesReference(true);
			WindDirectionTimeSeriesReference = new EntityReference<Vector2DTimeSeries>(true);
		}

		/// <inheritdoc />
		public override bool HasRecentData(DateTime time)
		{
			// Only five of the eight series are passed. Barometric pressure, wind speed and wind
			// direction are left out, so fresh data in those alone does not count.
			return InstantDisplayValidity.HasRecentData(time, TemperatureTimeSeries, HumidityTimeSeries, SolarRadiationTimeSeries, PrecipitationTimeSeries, WeatherTypeTimeSeries);
		}

		/// <inheritdoc />
		protected override void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
		{
			// The base setup runs first, and the precipitation group and other series are then
			// added to its MainChart.
			base.PopulateClientEntityDetails(context, details);
			// With no precipitation series, no precipitation group or axis is created.
			if (PrecipitationTimeSeries is not null)
			{
				var group = details.MainChart.GetOrCreateGroup(context.QuantityService.GetQuantity(StandardQuantities.Precipitation));
				// Adds a fixed 0 to 100 axis with autoscale off and the axis reversed, so values
				// grow downward from the top.
				group.VerticalAxis.Add(new ChartVerticalAxis { Minimum = 0, Maximum = 100, IsAutoScale = false, IsReverseAxis = true });
				// The first view of precipitation keeps the largest value in each aggregation
				// bucket and is titled as accumulation.
				group.CreateScalarTimeSeries(PrecipitationTimeSeries)
					.SetAggregationFunction(AggregationFunction.Max)
					.SetTitle(EntitiesResources.Accumulation);
				// The second view of the same series sums values in five-minute buckets and
				// multiplies them by 12 to give an hourly rate: a 5-minute sum of 0.5 mm is shown
				// as 6 mm/h. It is drawn as columns against the axis at index 1 of the group.
				group.CreateScalarTimeSeries(PrecipitationTimeSeries)
					.SetTitle(EntitiesResources.Intensity)
					.SetVerticalAxisIndex(1)
					.SetAggregationFunction(AggregationFunction.Sum)
					.SetAggregationPeriod(TimeSpan.FromMinutes(5d))
					.SetDataScale((double)12) // on ramène a 60 minute pour affichage mm/h dans le tooltip
					.SetRepresentationType(ChartSerieType.Column);
			}

			// Appends the remaining series after any precipitation group.
			details.MainChart
				.AddTimeSeries(TemperatureTimeSeries)
				.AddTimeSeries(BarometricPressureTimeSeries)
				.AddTimeSeries(WindSpeedTimeSeries)
				.AddTimeSeries(WeatherTypeTimeSeries)
				.AddTimeSeries(HumidityTimeSeries)
				.AddTimeSeries(SolarRadiationTimeSeries)
				.AddTimeSeries(TemperatureTimeSeries)
				.AddTimeSeries(TemperatureTimeSeries)
				.AddTimeSeries(TemperatureTimeSeries)

				;
		}
	}
}
