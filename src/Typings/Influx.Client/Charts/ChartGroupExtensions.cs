/*
 * Fluent extension methods that build up a ChartGroup: they set its height, add series made from
 * scalar time series or scalar indicators, and add horizontal line and band annotations from
 * threshold configurations. Most methods change the group and return it so calls can be chained.
 * CreateScalarTimeSeries and CreateIndicator return the new ChartSerie instead, so the caller can
 * adjust it further. Each series creation fills the group's Quantity and the main vertical axis
 * QuantityId only when they are still empty, so the first series added sets the group's default
 * unit unless the axis unit was already set. A threshold level picks two colors: a named color for
 * lines and threshold series, and a separate hex color for range bands.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Indicators;
using ValidationHelper = FendaVia.Em2s.ValidationHelper;

namespace FendaVia.Influx.Client
{
    public static class ChartGroupExtensions
    {
        /// <summary>
        /// Height is a string, so the pixel count is formatted with the invariant culture to keep
        /// the text independent of the current culture, e.g. 250 becomes "250".
        /// </summary>
        public static ChartGroup SetPixelHeight(this ChartGroup chartGroup, int height)
        {
            ValidationHelper.IsNotNull(chartGroup);
            chartGroup.Height = height.ToString(CultureInfo.InvariantCulture);
            return chartGroup;
        }

        /// <summary>
        /// Writes the named size "Small" into the same Height string that SetPixelHeight fills with
        /// a number, so whichever call runs last wins.
        /// </summary>
        public static ChartGroup SetSmallHeight(this ChartGroup chartGroup)
        {
            ValidationHelper.IsNotNull(chartGroup);
            chartGroup.Height = "Small";
            return chartGroup;
        }

        /// <summary>
        /// A null timeSeries is skipped and the group is returned unchanged, which lets callers
        /// chain optional series. CreateScalarTimeSeries instead passes its argument to
        /// ValidationHelper.IsNotNull.
        /// </summary>
        public static ChartGroup AddTimeSeries(
            this ChartGroup chartGroup,
            ScalarTimeSeries timeSeries,
            ChartDataStyleType? dataStyle = null,
            ChartSerieType? chartSerieType = null,
            string color = "",
            double? opacity = null,
            string seriesName = "",
            bool? isAutoScale = null,
            DashStyle? dashStyle = null)
        {
            ValidationHelper.IsNotNull(chartGroup);
            if (timeSeries != null)
            {
                chartGroup.CreateScalarTimeSeries(timeSeries, dataStyle, chartSerieType, color, opacity,
                    seriesName, isAutoScale, dashStyle);
            }

            return chartGroup;
        }

        /// <summary>
        /// Adds step-line series only for variable conditions that carry a threshold time series,
        /// through the private AddTimesSeries overload; all other conditions add nothing here.
        /// </summary>
        public static ChartGroup AddTimesSeries(this ChartGroup group, IEnumerable<IThresholdConfiguration> thresholds)
        {
            foreach (var sensorThreshold in thresholds)
            {
                group.AddTimesSeries(sensorThreshold.Name, sensorThreshold.Level, sensorThreshold.Conditions);
            }

            return group;
        }

        /// <summary>
        /// Style naming starts at "Generic", or the quantity mnemonic for a StandardQuantity, and
        /// the data style may append a suffix, e.g. "Generic" with Forecast becomes
        /// "Generic-Forecast". The series is appended to the group before the axis auto-scale and
        /// unit defaults are applied.
        /// </summary>
        public static ChartSerie CreateScalarTimeSeries(
            this ChartGroup chartGroup,
            ScalarTimeSeries timeSeries,
            ChartDataStyleType? dataStyle = null,
            ChartSerieType? chartSerieType = null,
            string color = "",
            double? opacity = null,
            string seriesName = "",
            bool? isAutoScale = null,
            DashStyle? dashStyle = null)
        {
            ValidationHelper.IsNotNull(chartGroup);
            ValidationHelper.IsNotNull(timeSeries);

            var chartSerie = new ChartSerie(timeSeries);
            chartSerie.Style.SeriesType = chartSerieType;
            chartSerie.Style.DashStyle = dashStyle;
            chartSerie.StyleName = "Generic";
            if (timeSeries.Quantity is StandardQuantity)
            {
                chartSerie.StyleName = timeSeries.Quantity.Mnemonic;
            }

            // The cast holds because the ChartSerie(ScalarTimeSeries) constructor always creates a
            // UDScalarTimeSeriesDataSource.
            var dataSource = (UDScalarTimeSeriesDataSource) chartSerie.DataSource;
            dataSource.ExtendLastValue = false;
            // Only when no series type was requested does a quantity with at least one value name
            // switch to StepArea with its last value extended. A null Quantity makes the
            // comparison false, so the defaults stay.
            if (!chartSerieType.HasValue)
            {
                if (timeSeries.Quantity?.ValueNames.Count > 0)
                {
                    dataSource.ExtendLastValue = true;
                    chartSerie.Style.SeriesType = ChartSerieType.StepArea;
                }
            }

            // Threshold extends the last value even if the value-name check left it false. Model
            // and Forecast rename the series with a localized format and turn on multi-scenario
            // display, and Forecast reads LastForecast samples instead of Observed ones. Any other
            // value leaves the data source as it is.
            if (dataStyle.HasValue)
            {
                switch (dataStyle)
                {
                    case ChartDataStyleType.Threshold:
                        dataSource.DataSamplesType = DataSamplesTypes.Observed;
                        dataSource.ExtendLastValue = true;
                        chartSerie.StyleName += "-Threshold";
                        break;
                    case ChartDataStyleType.Measure:
                        dataSource.DataSamplesType = DataSamplesTypes.Observed;
                        break;
                    case ChartDataStyleType.Model:
                        dataSource.DataSamplesType = DataSamplesTypes.Observed;
                        chartSerie.Name = StringHelper.FormatCurrentUICulture(ClientResourcesUI.ModelTimeSeriesChartNameFormat, timeSeries.Name);
                        chartSerie.StyleName += "-Model";
                        // WithMultiScenarioDisplay returns the same instance, so this reassignment
                        // keeps the same series.
                        chartSerie = chartSerie.WithMultiScenarioDisplay();
                        break;
                    case ChartDataStyleType.Forecast:
                        dataSource.DataSamplesType = DataSamplesTypes.LastForecast;
                        chartSerie.Name = StringHelper.FormatCurrentUICulture(ClientResourcesUI.ModelForecastTimeSeriesChartNameFormat,
                            timeSeries.Name);
                        chartSerie.StyleName += "-Forecast";
                        chartSerie = chartSerie.WithMultiScenarioDisplay();
                        break;
                }
            }

            // A non-blank seriesName overrides both the time series name and the Model or Forecast
            // name set above.
            if (!String.IsNullOrWhiteSpace(seriesName))
            {
                chartSerie.Name = seriesName;
            }

            if (!String.IsNullOrWhiteSpace(color))
            {
                chartSerie.SetColor(color);
            }

            chartSerie.SetOpacity(opacity);

            chartGroup.Series.Add(chartSerie);

            // If the caller gave no auto-scale choice, a quantity with exactly two value names
            // turns auto-scale off. Any other count leaves it null, and then the axis keeps its
            // current setting.
            if (!isAutoScale.HasValue)
            {
                if (timeSeries.Quantity?.ValueNames.Count == 2)
                {
                    isAutoScale = false;
                }
            }

            chartGroup.SetAutoScaleToVerticalAxis(chartSerie.VerticalAxisIndex, isAutoScale);

            // The group quantity is set only once. A series without a quantity stores
            // ChartBaseExtensions.EmptyQuantity, so later series do not replace it.
            if (chartGroup.Quantity == null)
            {
                chartGroup.Quantity = timeSeries.Quantity != null ? timeSeries.Quantity : ChartBaseExtensions.EmptyQuantity;
            }

            // The axis unit is filled only when nothing has set it yet, so an earlier
            // SetVerticalAxisUnit call is kept.
            if (!chartGroup.MainVerticalAxis.QuantityId.HasValue && chartGroup.Quantity != null)
            {
                chartGroup.MainVerticalAxis.QuantityId = chartGroup.Quantity.Id;
            }

            return chartSerie;
        }

        /// <summary>
        /// IsAutoScale changes only when the axis slot at axisIndex is non-null and a value was
        /// given. A null isAutoScale means the current setting stays.
        /// </summary>
        private static void SetAutoScaleToVerticalAxis(this ChartGroup group, int axisIndex, bool? isAutoScale)
        {
            if (group.VerticalAxis[axisIndex] != null && isAutoScale != null)
            {
                group.VerticalAxis[axisIndex].IsAutoScale = isAutoScale.Value;
            }
        }

        /// <summary>
        /// Looks up the attached series by tag name and hands it to AddTimeSeries, so if the lookup
        /// yields null nothing is added. The entity itself is not validated.
        /// </summary>
        public static ChartGroup AddAttachedScalarTimeSeries(
            this ChartGroup chartGroup,
            IInfluxEntity entity,
            string attachedTimeSeriestagName,
            ChartDataStyleType? dataStyle = null,
            ChartSerieType? chartSerieType = null,
            string color = "",
            double? opacity = null)
        {
            ValidationHelper.IsNotNull(chartGroup);
            var scalarTimeseries = entity.GetAttachedScalarTimeSeries(attachedTimeSeriestagName);
            return chartGroup.AddTimeSeries(scalarTimeseries, dataStyle, chartSerieType, color, opacity);
        }

        /// <summary>
        /// The created series is only used to set DisplayName when one is given. opacity defaults
        /// to null here and is passed on explicitly, so CreateIndicator's default of 1 applies only
        /// when CreateIndicator is called directly.
        /// </summary>
        public static ChartGroup AddIndicator<TEntity>(
            this ChartGroup chartGroup,
            string indicatorName,
            IEntityBase entity,
            ChartSerieType? chartSerieType = null,
            string stackedGroup = null,
            string color = null,
            double? opacity = null,
            TimeSpan? aggregationPeriod = null,
            string displayedName = null)
        {
            var serie = chartGroup.CreateIndicator<TEntity>(indicatorName, entity, chartSerieType, stackedGroup, color, opacity, aggregationPeriod);
            if (!string.IsNullOrEmpty(displayedName))
            {
                serie.DisplayName = displayedName;
            }
            return chartGroup;
        }

        /// <summary>
        /// Resolves the indicator for TEntity by name through the group's Context.IndicatorManager
        /// and throws InvalidOperationException naming it if none is found. Without a requested
        /// type the series becomes Column. Style naming follows the time-series rule but adds no
        /// suffix, and the group quantity and axis unit are filled the same first-wins way.
        /// Auto-scale is not touched.
        /// </summary>
        public static ChartSerie CreateIndicator<TEntity>(
            this ChartGroup chartGroup,
            string indicatorName,
            IEntityBase entity,
            ChartSerieType? chartSerieType = null,
            string stackedGroup = null,
            string color = null,
            double? opacity = 1,
            TimeSpan? aggregationPeriod = null)
        {
            ValidationHelper.IsNotNull(chartGroup);
            ValidationHelper.IsNotNullOrWhiteSpace(indicatorName);

            var indicator = chartGroup.Context.IndicatorManager.GetScalarIndicator<TEntity>(indicatorName);

            if (indicator == null)
            {
                throw new InvalidOperationException($"Indicator {indicatorName} doesn't exist.");
            }

            var chartSerie =
                new ChartSerie(indicator, entity)
                {
                    StackedGroup = stackedGroup
                };
            chartSerie.Style.SeriesType = chartSerieType;
            if (!chartSerieType.HasValue)
            {
                chartSerie.Style.SeriesType = ChartSerieType.Column;
            }

            chartSerie.StyleName = "Generic";
            if (indicator.Quantity is StandardQuantity)
            {
                chartSerie.StyleName = indicator.Quantity.Mnemonic;
            }

            // Color is passed through even when null or blank, whereas CreateScalarTimeSeries
            // skips SetColor for blank colors.
            chartSerie.SetColor(color);
            chartSerie.SetOpacity(opacity);
            chartSerie.SetTitle(indicator.LocalizableTitle.Value);
            if (aggregationPeriod != null)
            {
                chartSerie.SetAggregationPeriod(aggregationPeriod.Value);
            }

            chartGroup.Series.Add(chartSerie);

            if (chartGroup.Quantity == null)
            {
                chartGroup.Quantity = indicator.Quantity != null ? indicator.Quantity : ChartBaseExtensions.EmptyQuantity;
            }

            if (!chartGroup.MainVerticalAxis.QuantityId.HasValue && chartGroup.Quantity != null)
            {
                chartGroup.MainVerticalAxis.QuantityId = chartGroup.Quantity.Id;
            }

            return chartSerie;
        }

        /// <summary>
        /// Resolves the standard quantity through the group's Context.QuantityService and then sets
        /// it as the axis unit with the overload below.
        /// </summary>
        public static ChartGroup SetVerticalAxisUnit(this ChartGroup chartGroup, StandardQuantities standardQuantity)
        {
            var unite = chartGroup.Context.QuantityService.GetQuantity(standardQuantity);
            return chartGroup.SetVerticalAxisUnit(unite);
        }

        /// <summary>
        /// Overwrites the main axis unit unconditionally, unlike series creation, which fills it
        /// only when empty. The group's Quantity is not changed.
        /// </summary>
        public static ChartGroup SetVerticalAxisUnit(this ChartGroup chartGroup, Quantity quantity)
        {
            chartGroup.MainVerticalAxis.QuantityId = quantity.Id;
            return chartGroup;
        }

        #region Annotations

        /// <summary>
        /// Uses the four-argument annotation constructor, so the line gets width 2.
        /// </summary>
        public static ChartGroup AddLineAnnotation(
            this ChartGroup group,
            double value,
            string name,
            string color = null,
            Quantity quantity = null,
            DashStyle? dashStyle = null)
        {
            var annotation = new ChartHorizontalLineAnnotation(value, name, color, quantity)
            {
                DashStyle = dashStyle
            };
            group.HorizontalAnnotations.Add(annotation);
            return group;
        }

        public static ChartGroup AddRangeAnnotation(
            this ChartGroup group,
            double? startValue,
            double? endValue,
            string name,
            string color = null,
            Quantity quantity = null)
        {
            var annotation = new ChartHorizontalRangeAnnotation(startValue, endValue, name, color, quantity);
            group.HorizontalAnnotations.Add(annotation);
            return group;
        }

        /// <summary>
        /// Draws lines at both bounds and a band between them. Only the end-value line carries the
        /// name, so the label appears once, and the lines and the band take separate colors.
        /// </summary>
        public static ChartGroup AddRangeAnnotationWithLines(
            this ChartGroup group,
            double startValue,
            double endValue,
            string name,
            string lineColor,
            string bandColor)
        {
            group.AddLineAnnotation(endValue, name, lineColor);
            group.AddLineAnnotation(startValue, String.Empty, lineColor);
            group.AddRangeAnnotation(startValue, endValue, String.Empty, bandColor);
            return group;
        }

        /// <summary>
        /// Expands each threshold through the per-threshold overload, passing the same quantity to
        /// every annotation.
        /// </summary>
        public static ChartGroup AddAnnotations(
            this ChartGroup group,
            IEnumerable<SensorThreshold> thresholds,
            Quantity quantity = null)
        {
            foreach (var sensorThreshold in thresholds)
            {
                group.AddAnnotations(sensorThreshold.Annotation, sensorThreshold.Level, sensorThreshold.Conditions,
                    quantity);
            }

            return group;
        }

        /// <summary>
        /// Same expansion as the overload above, for threshold configurations.
        /// </summary>
        public static ChartGroup AddAnnotations(
            this ChartGroup group,
            IEnumerable<IThresholdConfiguration> thresholds,
            Quantity quantity = null)
        {
            foreach (var sensorThreshold in thresholds)
            {
                group.AddAnnotations(sensorThreshold.Annotation, sensorThreshold.Level, sensorThreshold.Conditions,
                    quantity);
            }

            return group;
        }

        /// <summary>
        /// Greater and Lower each add one line at their threshold in the level color. Between adds
        /// one band from Minimum to Maximum in the band color. NotBetween adds two bands: one
        /// starting at Maximum with a null end, and one with a null start ending at Minimum. Other
        /// condition types are skipped. The colors are looked up before the loop, so an unsupported
        /// level throws even when conditions is empty.
        /// </summary>
        public static ChartGroup AddAnnotations(
            this ChartGroup group,
            string name,
            ThresholdLevel level,
            IEnumerable<ConfigurationCondition> conditions,
            Quantity quantity = null)
        {
            string color = GetColorString(level);
            string opacityColor = GetOpacityColorString(level);

            foreach (var condition in conditions)
            {
                if (condition is ConfigurationConditionGreater)
                {
                    var conditionGreater = (ConfigurationConditionGreater) condition;
                    group.AddLineAnnotation(conditionGreater.Threshold, name, color, quantity);
                }
                else if (condition is ConfigurationConditionLower)
                {
                    var conditionLower = (ConfigurationConditionLower) condition;
                    group.AddLineAnnotation(conditionLower.Threshold, name, color, quantity);
                }
                else if (condition is ConfigurationConditionBetween)
                {
                    var conditionBetween = (ConfigurationConditionBetween) condition;
                    group.AddRangeAnnotation(conditionBetween.Minimum, conditionBetween.Maximum, name, opacityColor,
                        quantity);
                }
                else if (condition is ConfigurationConditionNotBetween)
                {
                    var conditionNotBetween = (ConfigurationConditionNotBetween) condition;
                    group.AddRangeAnnotation(conditionNotBetween.Maximum, null, name, opacityColor, quantity);
                    group.AddRangeAnnotation(null, conditionNotBetween.Minimum, name, opacityColor, quantity);
                }
            }

            return group;
        }

        /// <summary>
        /// Applies the same condition-to-annotation mapping to the static condition types.
        /// </summary>
        private static void AddAnnotations(
            this ChartGroup group,
            string name,
            ThresholdLevel level,
            IEnumerable<ThresholdConfigurationCondition> conditions,
            Quantity quantity = null)
        {
            string color = GetColorString(level);
            string opacityColor = GetOpacityColorString(level);

            foreach (var condition in conditions)
            {
                if (condition is ConfigurationConditionStaticGreater)
                {
                    var conditionGreater = (ConfigurationConditionStaticGreater) condition;
                    group.AddLineAnnotation(conditionGreater.Threshold, name, color, quantity);
                }
                else if (condition is ConfigurationConditionStaticLower)
                {
                    var conditionLower = (ConfigurationConditionStaticLower) condition;
                    group.AddLineAnnotation(conditionLower.Threshold, name, color, quantity);
                }
                else if (condition is ConfigurationConditionStaticBetween)
                {
                    var conditionBetween = (ConfigurationConditionStaticBetween) condition;
                    group.AddRangeAnnotation(conditionBetween.Minimum, conditionBetween.Maximum, name, opacityColor,
                        quantity);
                }
                else if (condition is ConfigurationConditionStaticNotBetween)
                {
                    var conditionNotBetween = (ConfigurationConditionStaticNotBetween) condition;
                    group.AddRangeAnnotation(conditionNotBetween.Maximum, null, name, opacityColor, quantity);
                    group.AddRangeAnnotation(null, conditionNotBetween.Minimum, name, opacityColor, quantity);
                }
            }
        }

        /// <summary>
        /// Each variable Greater or Lower condition with a non-null threshold series becomes a
        /// series with the Threshold data style, StepLine type, the level color, opacity 1.0, the
        /// threshold name as series name and auto-scale on. The Threshold style also extends the
        /// last value and appends "-Threshold" to the style name.
        /// </summary>
        private static void AddTimesSeries(
            this ChartGroup group,
            string name,
            ThresholdLevel level,
            IEnumerable<ThresholdConfigurationCondition> conditions)
        {
            string color = GetColorString(level);

            foreach (var condition in conditions)
            {
                if (condition is ConfigurationConditionVariableGreater conditionGreater
                    && conditionGreater.ThresholdTimeSeries != null)
                {
                    group.AddTimeSeries(conditionGreater.ThresholdTimeSeries, ChartDataStyleType.Threshold,
                        ChartSerieType.StepLine, color, 1.0, name, true);
                }
                else if (condition is ConfigurationConditionVariableLower conditionLower
                         && conditionLower.ThresholdTimeSeries != null)
                {
                    group.AddTimeSeries(conditionLower.ThresholdTimeSeries, ChartDataStyleType.Threshold,
                        ChartSerieType.StepLine, color, 1.0, name, true);
                }
            }
        }

        /// <summary>
        /// Line color per level. Any level other than the three handled throws
        /// NotSupportedException.
        /// </summary>
        private static string GetColorString(ThresholdLevel level)
        {
            switch (level)
            {
                case ThresholdLevel.Information:
                    return "Green";
                case ThresholdLevel.Warning:
                    return "Orange";
                case ThresholdLevel.Critical:
                    return "Red";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Band color per level, kept separate from the line color and used for range annotations.
        /// It covers the same three levels and throws for any other.
        /// </summary>
        private static string GetOpacityColorString(ThresholdLevel level)
        {
            switch (level)
            {
                case ThresholdLevel.Information:
                    return "#00800040";
                case ThresholdLevel.Warning:
                    return "#FF8C0040";
                case ThresholdLevel.Critical:
                    return "#FF000040";
                default:
                    throw new NotSupportedException();
            }
        }

        #endregion
    }
}
