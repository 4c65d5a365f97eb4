/*
 * Adds a volumes section to a wastewater treatment plant's client details. The section shows a
 * chart with a seven-day observed horizon, daily rain from the nearest RainArea ancestor on a
 * secondary axis, a column group for each 24h volume series attached to the plant, and the
 * VolumeThreshold settings shown both as annotations and as series. The 24h series are found by
 * the tags that WasteWaterTreatmentPlantExtensions.OnSave uses, so a volume appears here only
 * after that method has created its series.
 */
using FendaVia.Configuration;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Client;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.Users;
using System;

namespace FendaVia.Influx.Entities.EntitiesExtentions
{
	/// <summary>
	/// The cast on context.Entity assumes that this composer is only run for
	/// WasteWaterTreatmentPlant entities; any other entity type throws InvalidCastException.
	/// </summary>
	internal class WasteWaterTreatmentPlantEntityExtensions : IClientEntityDetailsContent, IClientEntityComposer
	{
		public void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
		{
			var entity = (WasteWaterTreatmentPlant)context.Entity;
			var order = 5; //Order used in client for WWTP Editor (Component.tsx file)

			CreateChartVolumeSection(context, details, entity, order);
		}

		/// <summary>
		/// Create the section chart of the volume
		/// </summary>
		/// <param name="context">The <see cref="ClientCompositionContext"/></param>
		/// <param name="details">The <see cref="EntityDetails"/></param>
		/// <param name="wwtp">The <see cref="WasteWaterTreatmentPlant"/> from which we need to extract the history</param>
		/// <param name="order">The order</param>
		private static void CreateChartVolumeSection(ClientCompositionContext context, EntityDetails details, WasteWaterTreatmentPlant wwtp, int order)
		{
			// The rain area comes from the default hierarchy. It is passed on without a null
			// check, unlike the check in CatchpitInlet.
			var rainArea = context.HierarchyService.GetFirstAncestorUsingDefaultHierarchy<RainArea>(wwtp);
			var chartVolume = details.CreateNewSection(order, EntitiesResources.Volumes).CreateChart()
				.SetObservedHorizon(TimeSpan.FromDays(7))
				.AddRainInSecondaryAxis(rainArea, RainIndicatorPeriod.Day);
			var groupVolume = AddVolumeGroup(wwtp, chartVolume);

			// Thresholds are resolved through the default hierarchy for context.Entity and used
			// twice below, so they are enumerated more than once.
			var volumesThresholds = context.EntityStore.GetService<IInfluxSettingsService>().GetSettingUsingDefaultHierarchy<VolumeThreshold>(context.Entity).AsEnumerable();
			// The thresholds become volume annotations on the chart, and the same sequence is also
			// added to the volume group as series.
			chartVolume.AddAnnotations(volumesThresholds, StandardQuantities.Volume, 1.2);
			groupVolume.AddTimesSeries(volumesThresholds);
		}

		/// <summary>
		/// Add the volumes group to the chart 
		/// </summary>
		/// <param name="chartVolume">The <see cref="Chart"/> volumes</param>
		/// <param name="wwtp">The <see cref="WasteWaterTreatmentPlant"/> from which we need to extract the history</param>
		private static ChartGroup AddVolumeGroup(WasteWaterTreatmentPlant wwtp, Chart chartVolume)
		{

			// Only the 24h tags are read; the hourly series that OnSave creates are not charted
			// here.
			var upStreamVolumeSeriesVolume = wwtp.GetAttachedScalarTimeSeries(WasteWaterTreatmentPlantExtensions.UpStreamVolume24HTag);
			var incomingVolumeSeriesVolume = wwtp.GetAttachedScalarTimeSeries(WasteWaterTreatmentPlantExtensions.IncomingVolume24HTag);
			var externalVolumeSeriesVolume = wwtp.GetAttachedScalarTimeSeries(WasteWaterTreatmentPlantExtensions.ExternalVolume24HTag);
			var treatedVolumeSeriesVolume = wwtp.GetAttachedScalarTimeSeries(WasteWaterTreatmentPlantExtensions.TreatedVolume24HTag);
			var bypassVolumeSeriesVolume = wwtp.GetAttachedScalarTimeSeries(WasteWaterTreatmentPlantExtensions.BypassVolume24HTag);


			// The group is created and returned even when every series is null, so the thresholds
			// always have a group to go into.
			var groupVolume = chartVolume.CreateGroup();

			// Each series is added as a measure column only when present, so the column order is
			// incoming, external, treated, upstream, bypass.
			if (incomingVolumeSeriesVolume != null)
			{
				groupVolume.CreateScalarTimeSeries(incomingVolumeSeriesVolume, ChartDataStyleType.Measure, ChartSerieType.Column).SetColor(FlowType.A3.GetColor());
			}

			if (externalVolumeSeriesVolume != null)
			{
				// External and treated columns get no explicit color, unlike incoming, upstream
				// and bypass.
				groupVolume.CreateScalarTimeSeries(externalVolumeSeriesVolume, ChartDataStyleType.Measure, ChartSerieType.Column);
			}

			if (treatedVolumeSeriesVolume != null)
			{
				groupVolume.CreateScalarTimeSeries(treatedVolumeSeriesVolume, ChartDataStyleType.Measure, ChartSerieType.Column);
			}

			if (upStreamVolumeSeriesVolume != null)
			{
				groupVolume.CreateScalarTimeSeries(upStreamVolumeSeriesVolume, ChartDataStyleType.Measure, ChartSerieType.Column).SetColor(FlowType.A2.GetColor());
			}

			if (bypassVolumeSeriesVolume != null)
			{
				groupVolume.CreateScalarTimeSeries(bypassVolumeSeriesVolume, ChartDataStyleType.Measure, ChartSerieType.Column).SetColor(FlowType.A5.GetColor());
			}

			return groupVolume;
		}
	}
}
