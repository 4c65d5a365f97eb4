/*
 * Derives sector volumes from the flow meter indicators upstream and downstream of the sector at a
 * single time. For each volume kind (total, dry weather, steady, waste water), the upstream
 * samples are summed, the downstream samples are summed, and the upstream sum is subtracted from
 * the downstream sum. Compute calls ProcessSerie once per kind, ProcessSerie calls ComputeValue
 * for each side, and Compute then writes each result as a sample. Overload rain volume and the
 * steady volume ratio with its threshold class are built from these results.
 */
namespace FendaVia.Influx.Entities.PerformanceIndicator
{
	#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;
	#endregion

	/// <summary>
	/// Defines a sector to evaluate in quasi-real time the flows and the infiltrated rainfalls in associated network.
	/// </summary>
	[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
	[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.SectorIndicator))]
	public class SectorIndicator : VolumeIndicator
	{
		#region Properties

		/// <summary>
		/// Gets or sets the upstream flow meter reference collection.
		/// </summary>
		[DataMember(Name = "UpstreamIndicatorCollection")]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.UpstreamIndicatorCollection))]
		private EntityCollection<FlowMeterIndicator> UpstreamIndicatorReferenceCollection { get; set; }

		/// <summary>
		/// Gets the collection of flow meters located upstream the sector.
		/// </summary>
		public IList<FlowMeterIndicator> UpstreamIndicatorCollection => this.UpstreamIndicatorReferenceCollection.Collection;

		/// <summary>
		/// Gets or sets the downstream flow meter reference collection.
		/// </summary>
		[DataMember(Name = "DownstreamIndicatorCollection")]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.DownstreamIndicatorCollection))]
		private EntityCollection<FlowMeterIndicator> DownstreamIndicatorReferenceCollection { get; set; }

		/// <summary>
		/// Gets the collection of flow meters located downstream the sector.
		/// </summary>
		public IList<FlowMeterIndicator> DownstreamIndicatorCollection => this.DownstreamIndicatorReferenceCollection.Collection;
		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public SectorIndicator()
		{
			// Both start empty, so the collection properties do not return null on a newly built
			// instance.
			this.UpstreamIndicatorReferenceCollection = new EntityCollection<FlowMeterIndicator>();
			this.DownstreamIndicatorReferenceCollection = new EntityCollection<FlowMeterIndicator>();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Main computation method.
		/// </summary>
		/// <param name="time">The computing date/time.</param>
		public void Compute(DateTime time)
		{
			// Everything below depends on flow meter series already holding samples at this time,
			// which the scheduler writes before it calls Compute.
			if (this.DownstreamIndicatorCollection != null && this.UpstreamIndicatorReferenceCollection != null)
			{
				// Example: downstream samples of 120 and 30 and an upstream sample of 100 give 150
				// − 100 = 50. A negative result is still saved, but with its validity flag false.
				var waterVolume = ProcessSerie(this.UpstreamIndicatorCollection.Select(e => e.AverageVolumeTimeSeries), this.DownstreamIndicatorCollection.Select(e => e.AverageVolumeTimeSeries), time);
				if (waterVolume.HasValue)
				{
					var dataSample = InfluxDataSampleHelper.CreateRaw<double>(time, waterVolume.Value, waterVolume.Value >= 0, default(DataSampleQuality));
					this.AverageVolumeTimeSeries.Source.SaveDataSample(dataSample);
				}

				var dryWeatherVolume = ProcessSerie(this.UpstreamIndicatorCollection.Select(e => e.AverageDryWeatherVolumeTimeSeries), this.DownstreamIndicatorCollection.Select(e => e.AverageDryWeatherVolumeTimeSeries), time);
				if (dryWeatherVolume.HasValue)
				{
					var dataSample = InfluxDataSampleHelper.CreateRaw<double>(time, dryWeatherVolume.Value, dryWeatherVolume.Value >= 0, default(DataSampleQuality));
					this.AverageDryWeatherVolumeTimeSeries.Source.SaveDataSample(dataSample);
				}

				var steadyVolume = ProcessSerie(this.UpstreamIndicatorCollection.Select(e => e.AverageSteadyVolumeTimeSeries), this.DownstreamIndicatorCollection.Select(e => e.AverageSteadyVolumeTimeSeries), time);
				if (steadyVolume.HasValue)
				{
					var dataSample = InfluxDataSampleHelper.CreateRaw<double>(time, steadyVolume.Value, steadyVolume.Value >= 0, default(DataSampleQuality));
					this.AverageSteadyVolumeTimeSeries.Source.SaveDataSample(dataSample);

					// The ratio needs both volumes to be strictly positive, so there is no
					// division by zero and negative volumes never produce a ratio.
					if (waterVolume.HasValue && waterVolume.Value > 0 && steadyVolume.Value > 0)
					{
						var ratio = Math.Abs(steadyVolume.Value / waterVolume.Value);

						// Valeur seuil
						var threshold = PerformanceRatio.Low;
						// Example: with LowThreshold 0.3 and MediumThreshold 0.6, a ratio of 0.5
						// is Medium, 0.7 is High, and exactly 0.3 is Low, because both comparisons
						// are strict.
						if (ratio > this.MediumThreshold)
						{
							threshold = PerformanceRatio.High;
						}
						else if (ratio > this.LowThreshold)
						{
							threshold = PerformanceRatio.Medium;
						}

						// The threshold class is stored as the enum's integer value in a double
						// series.
						this.SteadyVolumeRatioTimeSeries.Source.SaveDataSample(InfluxDataSampleHelper.CreateRaw<double>(time, ratio, true, default(DataSampleQuality)));
						this.SteadyVolumeThresholdTimeSeries.Source.SaveDataSample(InfluxDataSampleHelper.CreateRaw<double>(time, (int)threshold, true, default(DataSampleQuality)));
					}
				}

				// Overload is only written when both volumes exist. A dry weather volume above the
				// total volume gives a negative overload that is flagged invalid.
				if (waterVolume.HasValue && dryWeatherVolume.HasValue)
				{
					var overloadVolume = waterVolume.Value - dryWeatherVolume.Value;
					var dataSample = InfluxDataSampleHelper.CreateRaw<double>(time, overloadVolume, overloadVolume >= 0, default(DataSampleQuality));
					this.OverloadRainVolumeTimeSeries.Source.SaveDataSample(dataSample);
				}

				// Computed independently of the other volumes; a missing waste water value affects
				// nothing else.
				var wasteWaterVolume = ProcessSerie(this.UpstreamIndicatorCollection.Select(e => e.WasteWaterVolumeTimeSeries), this.DownstreamIndicatorCollection.Select(e => e.WasteWaterVolumeTimeSeries), time);
				if (wasteWaterVolume.HasValue)
				{
					var dataSample = InfluxDataSampleHelper.CreateRaw<double>(time, wasteWaterVolume.Value, wasteWaterVolume.Value >= 0, default(DataSampleQuality));
					this.WasteWaterVolumeTimeSeries.Source.SaveDataSample(dataSample);
				}
			}
		}

		/// <summary>
		/// Processes the current serie of values.
		/// </summary>
		/// <param name="upstreamTimeSeries">Upstream data series.</param>
		/// <param name="downstreamTimeSeries">Downstream data series.</param>
		/// <param name="time">Current time.</param>
		/// <returns>Computed serie.</returns>
		private static double? ProcessSerie(IEnumerable<ScalarTimeSeries> upstreamTimeSeries, IEnumerable<ScalarTimeSeries> downstreamTimeSeries, DateTime time)
		{
			var upstreamValue = ComputeValue(upstreamTimeSeries, time);
			var downstreamValue = ComputeValue(downstreamTimeSeries, time);

			// If either side has no valid sample, the result is null and the caller writes
			// nothing. A sector with no upstream indicators therefore never gets a value.
			if ((downstreamValue != null) && (upstreamValue != null))
			{
				return downstreamValue.Value - upstreamValue.Value;
			}

			return null;
		}

		/// <summary>
		/// Computes the value.
		/// </summary>
		/// <param name="timeSeries">Time serie.</param>
		/// <param name="time">Current time.</param>
		/// <returns>Total Value.</returns>
		private static double? ComputeValue(IEnumerable<ScalarTimeSeries> timeSeries, DateTime time)
		{
			// Sums only valid, non-missing samples. If one of two meters lacks a sample, the sum
			// uses the other one alone and is not marked partial.
			var value = 0d;
			var isValid = false;
			foreach (var serie in timeSeries)
			{
				var dataSample = serie.GetDataSample<double>(time);
				if (dataSample != null && dataSample.IsValidAndNotMissing())
				{
					isValid = true;
					value = value + dataSample.Value;
				}
			}

			// Null means no series had a valid sample, which includes an empty collection. A valid
			// total of 0 is still returned as 0.
			if (isValid)
			{
				return value;
			}

			return null;
		}

		#endregion
	}
}
