/*
 * Computes volume indicators for one flow meter at a given time, by one of two paths.
 * ComputeDryWeather averages the supplied flow samples over the lookup period and turns the mean
 * into a volume. It then aggregates the meter's own flow over a daily steady window and derives
 * waste-water volume and a classified steady ratio. ComputeWetWeather stores the current volume,
 * computes rain overload and carries forward the steady and waste-water samples recorded at
 * lastDryTime. Both paths return early when an aggregate is missing or invalid, so any later
 * series get no sample for that time.
 */
namespace FendaVia.Influx.Entities.PerformanceIndicator
{
	using System;
	using System.Linq;
	using System.Threading;
	using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;
	using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;

	using FendaVia.Em2s;
	using FendaVia.Em2s.Configuration;
	using FendaVia.Em2s.Connectors;
	using FendaVia.Em2s.TimeSeries;
	using FendaVia.Influx.TimeSeries;

	[DataContract(Namespace = "http://schemas.acme.example/influx/1.0.0")]
	[LocalizableDisplayName(typeof(EntitiesResources), Name = "FlowMeterIndicator")]
	public class FlowMeterIndicator : VolumeIndicator
	{
		/// <summary>
		/// Coefficient 1.0 leaves the steady volume unscaled; the reference and window are created
		/// here so a fresh instance never holds null for them.
		/// </summary>
		public FlowMeterIndicator ()
		{
			this.AttenuationCoefficient = 1.0;
			this.FlowMeterReference = new EntityReference<FlowMeter>();
			this.SteadyVolumeWindow = new SteadyFlowWindow();
		}

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), Name = "AttenuationCoefficient")]
		public double AttenuationCoefficient { get; set; }

		/// <summary>
		/// The meter is persisted only through FlowMeterReference, serialized under the name
		/// "FlowMeter"; this property reads and writes that reference's Instance.
		/// </summary>
		public FlowMeter FlowMeter
		{
			get { return this.FlowMeterReference.Instance; }
			set { this.FlowMeterReference.Instance = value; }
		}

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), Name = "SteadyVolumeWindow")]
		public SteadyFlowWindow SteadyVolumeWindow { get; set; }

		[DataMember(Name = "FlowMeter")]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), Name = "FlowMeter")]
		private EntityReference<FlowMeter> FlowMeterReference { get; set; }

		public void ComputeDryWeather(DateTime time, TimeSpan lookupPeriod, DataSample<double>[] values)
		{
			// Compute total volume over the lookup period
			var volumes = InfluxDataSampleHelper.AggregateDataSamples(time.Add(-lookupPeriod), time, lookupPeriod, AggregationFunction.WeightedMean, values, CancellationToken.None);
			// Aggregating over [time - lookupPeriod, time] with a step equal to the period should
			// give exactly one bucket; any other count is treated as no result.
			if(volumes == null || volumes.Length != 1)
			{
				return;
			}

			var volume = volumes[0];
			if(volume.IsInvalidOrMissing())
			{
				return;
			}

			// The weighted mean is a rate per second, so 0.5 over one hour gives 0.5 × 3600 =
			// 1800; negative volumes are still saved but flagged invalid.
			double sensorVolume = volume.Value * lookupPeriod.TotalSeconds;
			bool isValid = sensorVolume >= 0.0;
			AverageVolumeTimeSeries.Source.SaveDataSample(InfluxDataSampleHelper.CreateRaw(time, sensorVolume, isValid));

			AverageDryWeatherVolumeTimeSeries.Source.SaveDataSample(InfluxDataSampleHelper.CreateRaw(time, sensorVolume, isValid));

			// Dry weather carries no rain overload, so zero is stored as a valid sample.
			OverloadRainVolumeTimeSeries.Source.SaveDataSample(InfluxDataSampleHelper.CreateRaw(time, 0.0, true));

			// Compute the steady volume over its specific period
			var localTime = time.ToLocalTime().Date;
			// Window start and end are offsets from local midnight of the day that contains time.
			var start = localTime.Add(this.SteadyVolumeWindow.StartTime);
			var end = localTime.Add(this.SteadyVolumeWindow.EndTime);
			// Only a finished window is used: with a 02:00–05:00 window and a local time of 03:30,
			// end is after now, so the previous day's window is taken.
			if(end > time.ToLocalTime())
			{
				start = start.AddDays(-1);
				end = end.AddDays(-1);
			}

			start = start.ToUniversalTime();
			end = end.ToUniversalTime();
			// Only valid, non-missing flow samples feed the steady aggregate; FlowMeter must be
			// set, which OnValidate checks.
			var steadyVolumes = this.FlowMeter.FlowTimeSeries
				.GetDataSamples(start, end, true)
				.Where(e => e.IsValidAndNotMissing());
			// A step of end - start makes the whole window a single bucket.
			var steadyVolume = InfluxDataSampleHelper.AggregateDataSamples(start, end, end - start, AggregationFunction.WeightedMean, steadyVolumes, CancellationToken.None);
			if(steadyVolume == null || steadyVolume.Length != 1)
			{
				return;
			}

			var precipitation = steadyVolume[0];
			if(precipitation.IsInvalidOrMissing())
			{
				return;
			}

			// The steady rate is scaled by the lookup period, not the window length, so it is
			// comparable with sensorVolume, then multiplied by AttenuationCoefficient.
			double sensoredSteadyVolume = precipitation.Value * lookupPeriod.TotalSeconds * this.AttenuationCoefficient;
			bool sensoredSteadyVolumeIsValid = sensoredSteadyVolume >= 0.0;
			AverageSteadyVolumeTimeSeries.Source.SaveDataSample(InfluxDataSampleHelper.CreateRaw(time, sensoredSteadyVolume, sensoredSteadyVolumeIsValid));

			// Flagged invalid when the steady part exceeds the total volume.
			var sensoredWasteWaterVolume = sensorVolume - sensoredSteadyVolume;
			bool sensoredWasteWaterVolumeIsValid = sensoredWasteWaterVolume >= 0.0;
			WasteWaterVolumeTimeSeries.Source.SaveDataSample(InfluxDataSampleHelper.CreateRaw(time, sensoredWasteWaterVolume, sensoredWasteWaterVolumeIsValid));

			// Both volumes must be positive, which avoids division by zero and negative ratios.
			if(sensorVolume <= 0.0 || sensoredSteadyVolume <= 0.0)
			{
				return;
			}

			// Compute steady volume ratio
			var steadyRatio = sensoredSteadyVolume / sensorVolume;
			var threshold = PerformanceRatio.Low;
			if(steadyRatio > MediumThreshold)
			{
				threshold = PerformanceRatio.High;
			}
			else if(steadyRatio > LowThreshold)
			{
				threshold = PerformanceRatio.Medium;
			}

			SteadyVolumeRatioTimeSeries.Source.SaveDataSample(InfluxDataSampleHelper.CreateRaw(time, steadyRatio, true));
			SteadyVolumeThresholdTimeSeries.Source.SaveDataSample(InfluxDataSampleHelper.CreateRaw(time, (int)threshold, true));
		}

		public void ComputeWetWeather(DateTime time, TimeSpan lookupPeriod, DateTime lastDryTime, DataSample<double>[] values)
		{
			// Compute total volume over the lookup period
			var volumes = InfluxDataSampleHelper.AggregateDataSamples(time.Add(-lookupPeriod), time, lookupPeriod, AggregationFunction.WeightedMean, values, CancellationToken.None);
			if(volumes == null || volumes.Length != 1)
			{
				return;
			}

			var volume = volumes[0];
			if(volume.IsInvalidOrMissing())
			{
				return;
			}

			double sensorVolume = volume.Value * lookupPeriod.TotalSeconds;
			// Saved as valid whatever its sign, unlike the dry path.
			AverageVolumeTimeSeries.Source.SaveDataSample(InfluxDataSampleHelper.CreateRaw(time, sensorVolume, true));

			// Compute total "steady" volume since the last period of time
			DataSample<double> steadyVolume = AverageSteadyVolumeTimeSeries.GetDataSample(lastDryTime);
			DataSample<double> wasteWaterVolume = this.WasteWaterVolumeTimeSeries.GetDataSample(lastDryTime);

			//Compute overload rain volume
			this.ComputeAndSaveRainOverVolume(time, lastDryTime, sensorVolume);

			// Copies the steady volume from lastDryTime to time, keeping its validity flag.
			if(steadyVolume != null)
			{
				AverageSteadyVolumeTimeSeries.Source.SaveDataSample(
					InfluxDataSampleHelper.CreateRaw(
						time,
						steadyVolume.Value,
						steadyVolume.IsValidAndNotMissing()));
			}

			this.ComputeAndSaveSteadyVolumeRatioAndThreshold(time, sensorVolume, wasteWaterVolume);

			if(wasteWaterVolume != null)
			{
				WasteWaterVolumeTimeSeries.Source.SaveDataSample(InfluxDataSampleHelper.CreateRaw(time, wasteWaterVolume.Value, wasteWaterVolume.IsValidAndNotMissing()));
			}
		}

		/// <summary>
		/// Ratio is |1 - wasteWater / volume|: 900 against 1200 gives 0.25, and so does 1500
		/// against 1200. Nothing is saved for a zero volume or a null or invalid waste-water
		/// sample.
		/// </summary>
		private void ComputeAndSaveSteadyVolumeRatioAndThreshold(DateTime time, double averageVolume, DataSample<double> wasteWaterVolume)
		{
			if(averageVolume == 0.0 ||
				wasteWaterVolume == null ||
				wasteWaterVolume.IsInvalidOrMissing())
			{
				return;
			}

			var steadyRatio = Math.Abs(1.0 - (wasteWaterVolume.Value / averageVolume));
			var threshold = PerformanceRatio.Low;
			if(steadyRatio > MediumThreshold)
			{
				threshold = PerformanceRatio.High;
			}
			else if(steadyRatio > LowThreshold)
			{
				threshold = PerformanceRatio.Medium;
			}

			SteadyVolumeRatioTimeSeries.Source.SaveDataSample(InfluxDataSampleHelper.CreateRaw(time, steadyRatio, true));
			SteadyVolumeThresholdTimeSeries.Source.SaveDataSample(InfluxDataSampleHelper.CreateRaw(time, (int)threshold, true));
		}

		/// <summary>
		/// Copies the dry-time volume to the dry-weather series at time, then saves the excess as
		/// overload: 2000 - 1200 = 800, and 1000 - 1200 is clamped to 0. Nothing is written if the
		/// dry-time sample is null or invalid.
		/// </summary>
		private void ComputeAndSaveRainOverVolume(DateTime time, DateTime lastDryTime, double averageVolume)
		{
			var previousDryTimeVolume = this.AverageVolumeTimeSeries.GetDataSample(lastDryTime);
			if(previousDryTimeVolume == null || previousDryTimeVolume.IsValidAndNotMissing() == false)
			{
				return;
			}

			this.AverageDryWeatherVolumeTimeSeries.Source.SaveDataSample(
				InfluxDataSampleHelper.CreateRaw(
					time,
					previousDryTimeVolume.Value,
					previousDryTimeVolume.IsValidAndNotMissing()));

			var overloadRainVolume = averageVolume - previousDryTimeVolume.Value;
			overloadRainVolume = overloadRainVolume > 0 ? overloadRainVolume : 0;
			this.OverloadRainVolumeTimeSeries.Source.SaveDataSample(
				InfluxDataSampleHelper.CreateRaw(
					time,
					overloadRainVolume,
					true));
		}

		protected override void OnValidate(IObjectValidationContext context)
		{
			base.OnValidate(context);

			// Adds an error after the base checks when no flow meter is referenced.
			context.CheckEntityReferenceIsNotNull(this, this.FlowMeterReference);
		}
	}
}
