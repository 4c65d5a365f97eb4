/*
 * Abstract base for catchpit inlet equipment that stores the inlet's geometry, outflow diameter
 * and a battery-level series. It also builds the client detail view. PopulateClientEntityDetails
 * reuses or creates section 1 and gives it a new main chart. That chart is then filled in a fixed
 * order: a rain group (only when a RainArea ancestor exists), then the subclass's percentage and
 * indicator groups, then the battery group. GetCloggingPercentage reads one sample from the series
 * that the subclass returns and formats it, or returns an empty value when there is no series or
 * no sample.
 */
using FendaVia.Configuration;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Users;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities.CatchpitInlet
{
	[DataContract(Name = "CatchpitInlet", Namespace = Constants.InfluxNamespace)]

	public abstract class CatchpitInlet : Equipment
	{
		#region property

		/// <summary>
		/// The height in meters
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Height))]
		public double Height { get; set; }

		/// <summary>
		/// The width in meters
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Width))]
		public double Width { get; set; }

		/// <summary>
		/// The length in meters
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Length))]
		public double Length { get; set; }

		/// <summary>
		/// The height in meters
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.HeightBelowSensor))]
		public double HeightBelowSensor { get; set; }

		/// <summary>
		/// Serialized under the name of the BatteryLevelPercentageTimeSeries property, so the data
		/// contract exposes the reference with the series' name.
		/// </summary>
		[DataMember(Name = nameof(BatteryLevelPercentageTimeSeries))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Battery))]
		[StandardInfluxQuantity(StandardQuantities.Percent)]
		public ScalarTimeSeriesReference BatteryLevelPercentageTimeSeriesReference { get; set; } = new ScalarTimeSeriesReference(true);

		/// <summary>
		/// The battery level timeseries
		/// </summary>
		[ShowTimeSeriesInHierarchy]
		public ScalarTimeSeries BatteryLevelPercentageTimeSeries
		{
			// Pass-through to the reference, so reading or writing this property reads or writes
			// the series held by BatteryLevelPercentageTimeSeriesReference.
			get => BatteryLevelPercentageTimeSeriesReference.Instance;
			set => BatteryLevelPercentageTimeSeriesReference.Instance = value;
		}

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.OutflowDiameter))]
		public double OutflowDiameter { get; set; }

		#endregion

		#region abstract method
		/// <summary>
		/// Supplies the series read by GetCloggingPercentage; returning null makes that method
		/// return an empty value.
		/// </summary>
		protected abstract ScalarTimeSeries GetCloggingPercentageTimeSeries();

		/// <summary>
		/// Called by PopulateClientEntityGeneralChart after the rain group and before the
		/// indicators group.
		/// </summary>
		protected abstract void BuildPercentageChart(Chart chart);

		/// <summary>
		/// Called after BuildPercentageChart and before BuildBatteryChart, so its groups sit
		/// between those two.
		/// </summary>
		protected abstract void BuildIndicatorsChart(ClientCompositionContext context, Chart chart);
		#endregion

		#region method

		public ClientInstantValue GetCloggingPercentage(DateTime time)
		{
			var timeSeries = GetCloggingPercentageTimeSeries();
			// The converter is resolved before the null checks, so it is looked up even when the
			// result ends up empty.
			var serieConverter = ServiceProvider.GetService<IExtendedFormattedDataSampleConverter>();
			// The null-conditional call leaves dataSample null when there is no series, so a
			// missing series and a missing sample at this time both end in the empty branch.
			var dataSample = timeSeries?.GetDataSample(time);
			if (dataSample == null)
			{
				return ClientInstantValue.CreateEmpty();
			}

			return new ClientInstantValue(serieConverter.GetFormattedDataSample(timeSeries, dataSample));
		}

		/// <summary>
		/// Adds the general chart to section 1 after the base details are populated, so any content
		/// the base adds to that section is kept.
		/// </summary>
		protected override void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
		{
			base.PopulateClientEntityDetails(context, details);
			// Section 1 may already have been created by the base call; it is reused so the
			// section is not created twice.
			var section = details.Sections.FirstOrDefault(x => x.Id == 1);
			if (section is null)
			{
				// It's the first section
				section = details.CreateNewSection(EntitiesResources.General, 1);
			}
			// Replaces any existing MainChart with a fresh chart in section 1.
			details.MainChart = section.CreateChart();
			PopulateClientEntityGeneralChart(context, details.MainChart);
		}

		/// <summary>
		/// Always creates a group, even when there is no battery series, so the chart can end with
		/// an empty group.
		/// </summary>
		protected void BuildBatteryChart(Chart chart)
		{
			var batteryGroup = chart.CreateGroup();
			if (BatteryLevelPercentageTimeSeries != null)
			{
				_ = batteryGroup.AddTimeSeries(BatteryLevelPercentageTimeSeries);
			}
		}

		private void PopulateClientEntityGeneralChart(ClientCompositionContext context, Chart chart)
		{
			// Runs first so the rain group is created before every other group.
			BuildRainInformationChart(context, chart);

			BuildPercentageChart(chart);
			BuildIndicatorsChart(context, chart);

			BuildBatteryChart(chart);
		}

		private void BuildRainInformationChart(ClientCompositionContext context, Chart chart)
		{
			// With no RainArea ancestor in the default hierarchy, the chart gets no rain group at
			// all.
			var rainArea = context.HierarchyService.GetFirstAncestorUsingDefaultHierarchy<RainArea>(this);
			if (rainArea is null)
			{
				return;
			}

			// The rain group is made small and its vertical axes are cleared before
			// AddRainInSecondaryAxis places the rain on a secondary axis in this group.
			var rainGroup = chart.CreateGroup().SetSmallHeight();
			rainGroup.VerticalAxis.Clear();
			_ = chart.AddRainInSecondaryAxis(rainArea, RainIndicatorPeriod.Intensity, rainGroup);
		}
		#endregion
	}
}
