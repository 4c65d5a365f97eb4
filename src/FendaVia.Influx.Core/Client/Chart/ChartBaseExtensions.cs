/*
 * Fluent helpers that build a Chart by adding ChartGroups and filling them with time series,
 * indicators, threshold annotations and rain data; nearly every method returns the chart or group
 * it received so calls can be chained. GetOrCreateGroup is the hub: the series, indicator and
 * annotation methods pick their group by the data's Quantity, so data whose quantities compare
 * equal by == lands in one group. A null quantity maps to the shared EmptyQuantity. The annotation
 * methods can also widen the group's main vertical axis from threshold maxima. The rain methods
 * either add a reversed secondary axis to an existing group or insert a small reversed group at
 * the top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Indicators;

namespace FendaVia.Influx.Client
{
    public static class ChartBaseExtensions
    {
        public static Chart SetObservedHorizon(this Chart chart, TimeSpan horizon)
        {
            chart.ObservedHorizon = horizon;
            return chart;
        }

        public static Chart ShowInvalidDataByDefault(this Chart chart)
        {
            chart.DisplayInvalidData = true;
            return chart;
        }

        /// <summary>
        /// The new group has no Quantity, so GetOrCreateGroup will never return it later; data
        /// added by quantity goes to a separate group.
        /// </summary>
        public static ChartGroup CreateGroup(this Chart chart)
        {
            ChartGroup group = new(chart.Context);
            chart.Groups.Add(group);
            return group;
        }

        public static ChartGroup CreateGroup(this Chart chart, string title)
        {
            ChartGroup group = new(chart.Context) { Name = title };
            chart.Groups.Add(group);
            return group;
        }

        public static readonly Quantity EmptyQuantity = new() { Id = Guid.Empty };
        public static ChartGroup GetOrCreateGroup(this Chart chart, Quantity quantity)
        {
            if (quantity is null)
                quantity = EmptyQuantity;

            // LastOrDefault returns the most recently added matching group when several share the
            // quantity.
            var existingGroup = chart.Groups.LastOrDefault(g => g.Quantity == quantity);

            if (existingGroup != null)
                return existingGroup;

            var group = new ChartGroup(chart.Context) { Name = quantity.Name, Quantity = quantity };
            // Each named value of the quantity becomes a label on the main axis, its value cast to
            // int to serve as the label's position.
            if (quantity.ValueNames.Count > 0)
                group.MainVerticalAxis.Labels.AddRange(quantity.ValueNames.Select(v => new Lordetro.Em2s.Application.Dashboard.Widgets.Chart.ChartVerticalAxisLabelConfiguration()
                {
                    Title = v.Name,
                    Value = (int)v.Value
                }));
            // Ties the group's main axis to the quantity so it is scaled and labelled for that
            // quantity.
            group.MainVerticalAxis.QuantityId = quantity.Id;
            chart.Groups.Add(group);

            return group;
        }

        public static ChartGroup CreateGroup(this Chart chart, LocalizableString title)
        {
            ChartGroup group = new(chart.Context) { LocalizableName = title };
            chart.Groups.Add(group);
            return group;
        }

        /// <summary>
        /// The group's series are then stacked on each other instead of drawn side by side.
        /// </summary>
        public static ChartGroup EnableStackingChart(this ChartGroup chartGroup)
        {
            chartGroup.Stack = "normal";

            return chartGroup;
        }


        public static Chart AddTimeSeries(this Chart chart, ScalarTimeSeries timeSeries, ChartDataStyleType? chartDataTypeStyle = null, ChartSerieType? chartSerieType = null)
        {
            // A null series is ignored and the chart is returned unchanged.
            if (timeSeries != null)
                chart.GetOrCreateGroup(timeSeries.Quantity).AddTimeSeries(timeSeries, dataStyle: chartDataTypeStyle, chartSerieType: chartSerieType);

            return chart;
        }

        public static Chart AddIndicator<TEntity>(this Chart chart, string indicatorName, EntityBase entity, ChartSerieType? chartSerieType = null, string stackedGroup = null, string color = null, double? opacity = null)
        {
            ValidationHelper.IsNotNull(chart);
            ValidationHelper.IsNotNullOrWhiteSpace(indicatorName);

            // The indicator is resolved first only to learn its quantity, which selects the group
            // it is added to.
            var indicator = chart.Context.IndicatorManager.GetScalarIndicator<TEntity>(indicatorName);
            chart.GetOrCreateGroup(indicator.Quantity).AddIndicator<TEntity>(indicatorName, entity, chartSerieType, stackedGroup, color, opacity);

            return chart;
        }

        public static Chart AddAttachedScalarTimeSeries(this Chart chart, IInfluxEntity entity, string attachedTimeSeriestagName, ChartDataStyleType? chartDataTypeStyle = null, ChartSerieType? chartSerieType = null)
        {
            ValidationHelper.IsNotNull(chart);
            ValidationHelper.IsNotNull(entity);

            // If the entity has no attached series under that tag and null comes back,
            // AddTimeSeries adds nothing.
            var ts = entity.GetAttachedScalarTimeSeries(attachedTimeSeriestagName);
            return chart.AddTimeSeries(ts, chartDataTypeStyle, chartSerieType);
        }

        public static Chart AddAnnotations(this Chart chart, IEnumerable<SensorThreshold> thresholds, StandardQuantities standardQuantity, double? maxValueRatio = null, double? minValue = null)
        {
            var quantity = chart.Context.QuantityService.GetQuantity(standardQuantity);
            return chart.AddAnnotations(thresholds, quantity, maxValueRatio, minValue);
        }

        /// <summary>
        /// Annotations are always added when the quantity is known; the axis range is only changed
        /// when a ratio is given and at least one non-null condition exists.
        /// </summary>
        public static Chart AddAnnotations(this Chart chart, IEnumerable<SensorThreshold> thresholds, Quantity quantity, double? maxValueRatio = null, double? minValue = null)
        {
            if (quantity != null)
            {
                var group = chart.GetOrCreateGroup(quantity);
                group.AddAnnotations(thresholds, quantity);
                var conditions = thresholds.SelectMany(e => e.Conditions).SelectNonNull();
                if (thresholds.Count() > 0 && maxValueRatio.HasValue && conditions.Any())
                {
                    var maximum = conditions.Max(e => e.MaxValue);
                    if (minValue.HasValue)
                    {
                        // Headroom is proportional to the threshold span: max 50, minValue 10,
                        // ratio 0.2 gives Maximum 50 + 40 × 0.2 = 58 and Minimum 10.
                        group.MainVerticalAxis.Maximum = maximum + (maximum - minValue.Value) * maxValueRatio.Value;
                        group.MainVerticalAxis.Minimum = minValue;
                    }
                    else
                        group.MainVerticalAxis.Maximum = maximum * maxValueRatio.Value;
                }
            }
            return chart;
        }

        public static Chart AddAnnotations(this Chart chart, IEnumerable<IThresholdConfiguration> thresholds, StandardQuantities standardQuantity, double? maxValueRatio = null, double? minValue = null)
        {
            var quantity = chart.Context.QuantityService.GetQuantity(standardQuantity);
            return chart.AddAnnotations(thresholds, quantity, maxValueRatio, minValue);
        }

        public static Chart AddAnnotations(this Chart chart, IEnumerable<IThresholdConfiguration> thresholds, Quantity quantity, double? maxValueRatio = null, double? minValue = null)
        {
            if (quantity != null)
            {
                var group = chart.GetOrCreateGroup(quantity);
                group.AddAnnotations(thresholds, quantity);
                // Only static conditions have a fixed MaxValue, so other condition types are
                // annotated but never affect the axis range.
                var conditions = thresholds.SelectMany(e => e.Conditions).OfType<StaticConfigurationCondition>();
                if (thresholds.Any() && maxValueRatio.HasValue && conditions.Any())
                {
                    var maximum = conditions.OfType<StaticConfigurationCondition>().Max(e => e.MaxValue);
                    if (minValue.HasValue)
                    {
                        // Same formula as the SensorThreshold overload: max 80, minValue 0, ratio
                        // 0.1 gives Maximum 88 and Minimum 0.
                        group.MainVerticalAxis.Maximum = maximum + (maximum - minValue.Value) * maxValueRatio.Value;
                        group.MainVerticalAxis.Minimum = minValue;
                    }
                    else
                        group.MainVerticalAxis.Maximum = maximum * maxValueRatio.Value;
                }
            }
            return chart;
        }

        public static Chart AddExtraTimeSeries(this Chart chart, ExtraDisplayOptions options)
        {
            if (options != null && options.Series != null)
            {
                // Options whose TimeSeries is null are skipped; each remaining series goes to the
                // group of its own quantity.
                foreach (var optionTimeserie in options.Series.Where(s => s.TimeSeries != null))
                {
                    var ts = optionTimeserie.TimeSeries;
                    var s = chart.GetOrCreateGroup(ts.Quantity).CreateScalarTimeSeries(ts);
                    // The display name overrides the series name only when it is non-empty.
                    if (!string.IsNullOrEmpty(optionTimeserie.OptionalDisplayName))
                        s.Name = optionTimeserie.OptionalDisplayName;
                }


            }
            return chart;
        }

    

        /// <summary>
        /// Adds the rain of a rain area to a group of the chart (the given one, else the first one), on a
        /// vertical axis of its own drawn from the top, so that it doesn't hide the group's main data.
        /// </summary>
        public static Chart AddRainInSecondaryAxis(this Chart chart, RainArea rainArea, RainIndicatorPeriod period = RainIndicatorPeriod.Intensity, ChartGroup chartGroup = null)
        {
            ValidationHelper.IsNotNull(chart);
            if (rainArea == null)
                return chart;

            // Falls back to the chart's first group, and creates one when the chart has none yet.
            var group = chartGroup ?? chart.Groups.FirstOrDefault() ?? chart.CreateGroup();
            var serie = group.CreateRainSerie(rainArea, period);
            // The reversed axis draws the rain columns from the top down, and QuantityId lets it
            // scale for rain instead of sharing the main axis range.
            var axis = new ChartVerticalAxis { IsAutoScale = true, IsReverseAxis = true, QuantityId = serie.Quantity?.Id };
            group.VerticalAxis.Add(axis);
            // The index is read after the Add, so it points at the axis just created; the main
            // axis stays at index 0.
            serie.Serie.SetVerticalAxisIndex(group.VerticalAxis.Count - 1);

            return chart;
        }

        /// <summary>
        /// Adds the rain of a rain area in a small group of its own, above the other groups of the chart.
        /// </summary>
        public static Chart AddRainInTopGroup(this Chart chart, RainArea rainArea, RainIndicatorPeriod period = RainIndicatorPeriod.Intensity)
        {
            ValidationHelper.IsNotNull(chart);
            if (rainArea == null)
                return chart;

            var group = new ChartGroup(chart.Context).SetSmallHeight();
            // Inserting at 0 makes the rain group the first group of the chart, above all others.
            chart.Groups.Insert(0, group);
            group.CreateRainSerie(rainArea, period);
            // This group has only the main axis, so reversing it makes the rain hang from the top
            // of the small group.
            group.MainVerticalAxis.IsReverseAxis = true;

            return chart;
        }

        private static (ChartSerie Serie, Quantity Quantity) CreateRainSerie(this ChartGroup group, RainArea rainArea, RainIndicatorPeriod period)
        {
            // Intensity reads the intensity indicator; every other period reads the accumulation
            // indicator.
            string indicatorName = period == RainIndicatorPeriod.Intensity
                ? RainAreaIndicators.RainIntensityIndicator
                : RainAreaIndicators.RainAccumulationIndicator;
            // Hour aggregates the accumulation over one hour, Day over one day; any other period,
            // Intensity included, uses no aggregation.
            TimeSpan? aggregationPeriod = period switch
            {
                RainIndicatorPeriod.Hour => TimeSpan.FromHours(1),
                RainIndicatorPeriod.Day => TimeSpan.FromDays(1),
                _ => null
            };

            var serie = group.CreateIndicator<RainArea>(indicatorName, rainArea, ChartSerieType.Column, aggregationPeriod: aggregationPeriod);
            // The quantity is looked up separately because the caller needs it to tie a secondary
            // axis to rain.
            var quantity = group.Context.IndicatorManager.GetScalarIndicator<RainArea>(indicatorName).Quantity;
            return (serie, quantity);
        }
    }
}
