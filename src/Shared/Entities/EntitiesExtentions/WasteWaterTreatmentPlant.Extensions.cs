/*
 * Builds derived volume series for a wastewater treatment plant each time it is saved. For each
 * source flow series that is set (treated, incoming, bypass, upstream overflows and external
 * inflows), OnSave gets or creates two attached series identified by the tags below. The first is
 * an hourly series computed as the one-hour integral of the flow. The second is a daily series
 * computed as the one-day sum of that hourly series. Quantity and compute method are passed as
 * lambdas to the AssignIfNotConfigured calls. The daily series depends on the hourly one, so in
 * each pair the hourly series has to exist first.
 */
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.TimeSeries;
using System;

namespace FendaVia.Influx.Entities.EntitiesExtentions
{
	public static class WasteWaterTreatmentPlantExtensions
	{
		/// <summary>
		/// Tags that identify the attached series; WasteWaterTreatmentPlantEntityExtensions reads
		/// the 24h tags back to build its volume chart, so renaming a tag changes both the lookup
		/// here and the lookup there.
		/// </summary>
		public const string TreatedVolume24HTag = "TreatedVolume24h";
		public const string TreatedVolume1HTag = "TreatedVolume1h";
		public const string IncomingVolume24HTag = "IncomingVolume24h";
		public const string IncomingVolume1HTag = "IncomingVolume1h";

		/// <summary>
		/// Each flow has a pair of tags, one for the 24h series and one for the 1h series.
		/// </summary>
		public const string BypassVolume24HTag = "BypassVolume24h";
		public const string BypassVolume1HTag = "BypassVolume1h";
		public const string UpStreamVolume24HTag = "UpStreamVolume24h";
		public const string UpStreamVolume1HTag = "UpStreamVolume1h";
		public const string ExternalVolume24HTag = "ExternalVolume24h";
		public const string ExternalVolume1HTag = "ExternalVolume1h";

		/// <summary>
		/// This constant is not used by the code shown here.
		/// </summary>
		public const string WasteWaterTreatmentPlantExtensionsCreator = "WasteWaterTreatmentPlantExtensions";

		/// <summary>
		/// Each block runs only when its source flow series is set, so a plant with no flows
		/// configured gets no attached series from this method.
		/// </summary>
		public static void OnSave(WasteWaterTreatmentPlant entity, IInfluxEntitySaveChangesContext context)
		{
			if (entity.TreatedFlowTimeSeries != null)
			{
				// The hourly volume is the integral of the treated flow over each one-hour period.
				var hourlyTreatedVolume = context.GetOrCreateAttachedSeries(entity, TreatedVolume1HTag, EntitiesResources.TreatedVolume1h)
					.AssignStandardQuantityIfNotConfigured(() => context.GetStandardQuantity(StandardQuantities.Volume))
					.AssignComputeMethodIfNotConfigured(() => new PeriodicAggregation { AggregationFunction = PeriodicAggregationFunction.Integral, ComputePeriod = TimeSpan.FromHours(1), InputTimeSeries = entity.TreatedFlowTimeSeries });

				// The daily volume sums the hourly series over one day, so 24 hourly values of 100
				// give a daily value of 2400.
				_ = context.GetOrCreateAttachedSeries(entity, TreatedVolume24HTag, EntitiesResources.TreatedVolume24hUTC)
					.AssignStandardQuantityIfNotConfigured(() => context.GetStandardQuantity(StandardQuantities.Volume))
					.AssignComputeMethodIfNotConfigured(() => new PeriodicAggregation { AggregationFunction = PeriodicAggregationFunction.Sum, ComputePeriod = TimeSpan.FromDays(1), InputTimeSeries = hourlyTreatedVolume });
			}
			// Same pattern as the treated block, but the hourly series is kept in a variable so
			// the 24h sum can take it as input.
			if (entity.IncommingFlowTimeSeries != null)
			{
				var hourlyIncommingVolumeAttachedSeries = context.GetOrCreateAttachedSeries(entity, IncomingVolume1HTag, EntitiesResources.IncomingVolume1h)
					.AssignStandardQuantityIfNotConfigured(() => context.GetStandardQuantity(StandardQuantities.Volume));

				// The lambda reads entity.IncommingFlowTimeSeries only when it is called, so it
				// uses the flow series the entity holds at that moment.
				_ = hourlyIncommingVolumeAttachedSeries.AssignComputeMethodIfNotConfigured(() => new PeriodicAggregation { AggregationFunction = PeriodicAggregationFunction.Integral, ComputePeriod = TimeSpan.FromHours(1), InputTimeSeries = entity.IncommingFlowTimeSeries });

				_ = context.GetOrCreateAttachedSeries(entity, IncomingVolume24HTag, EntitiesResources.IncomingVolume24h)
					.AssignStandardQuantityIfNotConfigured(() => context.GetStandardQuantity(StandardQuantities.Volume))
					.AssignComputeMethodIfNotConfigured(() => new PeriodicAggregation { AggregationFunction = PeriodicAggregationFunction.Sum, ComputePeriod = TimeSpan.FromDays(1), InputTimeSeries = hourlyIncommingVolumeAttachedSeries });

			}

			// The bypass flow gives a 1h integral series and a 24h sum series that is built on
			// that 1h series.
			if (entity.BypassFlowTimeSeries != null)
			{
				var hourlyByPassVolumeAttachedSeries = context.GetOrCreateAttachedSeries(entity, BypassVolume1HTag, EntitiesResources.ByPassVolume1h)
					.AssignStandardQuantityIfNotConfigured(() => context.GetStandardQuantity(StandardQuantities.Volume));

				_ = hourlyByPassVolumeAttachedSeries.AssignComputeMethodIfNotConfigured(() => new PeriodicAggregation { AggregationFunction = PeriodicAggregationFunction.Integral, ComputePeriod = TimeSpan.FromHours(1), InputTimeSeries = entity.BypassFlowTimeSeries });

				_ = context.GetOrCreateAttachedSeries(entity, BypassVolume24HTag, EntitiesResources.ByPassVolume24h)
					.AssignStandardQuantityIfNotConfigured(() => context.GetStandardQuantity(StandardQuantities.Volume))
					.AssignComputeMethodIfNotConfigured(() => new PeriodicAggregation { AggregationFunction = PeriodicAggregationFunction.Sum, ComputePeriod = TimeSpan.FromDays(1), InputTimeSeries = hourlyByPassVolumeAttachedSeries });
			}

			// The upstream overflows series is integrated the same way: a 1h integral, and then a
			// daily sum of that integral.
			if (entity.UpStreamOverflowsTimeSeries != null)
			{
				var hourlyUpstreamVolumeAttachedSeries = context.GetOrCreateAttachedSeries(entity, UpStreamVolume1HTag, EntitiesResources.UpStreamVolume1h)
					.AssignStandardQuantityIfNotConfigured(() => context.GetStandardQuantity(StandardQuantities.Volume));

				_ = hourlyUpstreamVolumeAttachedSeries.AssignComputeMethodIfNotConfigured(() => new PeriodicAggregation { AggregationFunction = PeriodicAggregationFunction.Integral, ComputePeriod = TimeSpan.FromHours(1), InputTimeSeries = entity.UpStreamOverflowsTimeSeries });

				_ = context.GetOrCreateAttachedSeries(entity, UpStreamVolume24HTag, EntitiesResources.UpStreamVolume24hUTC)
					.AssignStandardQuantityIfNotConfigured(() => context.GetStandardQuantity(StandardQuantities.Volume))
					.AssignComputeMethodIfNotConfigured(() => new PeriodicAggregation { AggregationFunction = PeriodicAggregationFunction.Sum, ComputePeriod = TimeSpan.FromDays(1), InputTimeSeries = hourlyUpstreamVolumeAttachedSeries });

			}

			// The external inflows block is the last pair and follows the same hourly-then-daily
			// order.
			if (entity.ExternalInflowsTimeSeries != null)
			{
				var hourlyExternalVolumeAttachedSeries = context.GetOrCreateAttachedSeries(entity, ExternalVolume1HTag, EntitiesResources.ExternalVolume1h)
					.AssignStandardQuantityIfNotConfigured(() => context.GetStandardQuantity(StandardQuantities.Volume));

				_ = hourlyExternalVolumeAttachedSeries.AssignComputeMethodIfNotConfigured(() => new PeriodicAggregation { AggregationFunction = PeriodicAggregationFunction.Integral, ComputePeriod = TimeSpan.FromHours(1), InputTimeSeries = entity.ExternalInflowsTimeSeries });

				_ = context.GetOrCreateAttachedSeries(entity, ExternalVolume24HTag, EntitiesResources.ExternalVolume24hUTC)
					.AssignStandardQuantityIfNotConfigured(() => context.GetStandardQuantity(StandardQuantities.Volume))
					.AssignComputeMethodIfNotConfigured(() => new PeriodicAggregation { AggregationFunction = PeriodicAggregationFunction.Sum, ComputePeriod = TimeSpan.FromDays(1), InputTimeSeries = hourlyExternalVolumeAttachedSeries });
			}
		}
	}
}
