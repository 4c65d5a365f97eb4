namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using System;
    using System.Collections.Generic;
    using Lordetro.Em2s.Application.TimeSeries;

    /// <summary>
    /// Dassboard chart serie extensions methods
    /// </summary>
    public static class ChartSeriesExtensions
    {
        /// <summary>
        /// Sets the series representation type.
        /// </summary>
        /// <param name="chartSeries">The chart series.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static ChartSerie SetRepresentationType(this ChartSerie chartSeries, ChartSerieType type)
        {
            // Style is used without a null check, so the series must already carry a style
            // instance.
            ValidationHelper.IsNotNull(chartSeries);

            chartSeries.Style.SeriesType = type;

            return chartSeries;
        }

        /// <summary>
        /// Sets the color of the serie.
        /// </summary>
        /// <param name="chartSeries">The chart series.</param>
        /// <param name="color">The color.</param>
        public static ChartSerie SetColor(this ChartSerie chartSeries, string color)
        {
            ValidationHelper.IsNotNull(chartSeries);

            chartSeries.Style.Color = color;

            return chartSeries;
        }

        /// <summary>
        /// Sets the opacity.
        /// </summary>
        /// <param name="chartSerie">The chart serie.</param>
        /// <param name="opacity">The opacity.</param>
        public static ChartSerie SetOpacity(this ChartSerie chartSerie, double? opacity = null)
        {
            // A null opacity is a no-op here, so calling SetOpacity() with no argument keeps any
            // earlier value.
            ValidationHelper.IsNotNull(chartSerie);

            if (opacity.HasValue)
            {
                chartSerie.Style.Opacity = opacity.Value;
            }

            return chartSerie;
        }

        /// <summary>
        /// Set the title of the serie.
        /// </summary>
        /// <param name="chartSeries">The chart series.</param>
        /// <param name="title">The title.</param>
        public static ChartSerie SetTitle(this ChartSerie chartSeries, params string[] title)
        {
            ValidationHelper.IsNotNull(chartSeries);

            // The parts are joined with single spaces: SetTitle("Flow", "Avg") gives "Flow Avg".
            // With no arguments the name becomes the empty string, and null elements count as
            // empty.
            chartSeries.Name = string.Join(" ", title);
            return chartSeries;
        }

        /// <summary>
        /// Sets the index of the vertical axis.
        /// </summary>
        /// <param name="chartSeries">The chart series.</param>
        /// <param name="index">The index.</param>
        public static ChartSerie SetVerticalAxisIndex(this ChartSerie chartSeries, int index)
        {
            ValidationHelper.IsNotNull(chartSeries);

            chartSeries.VerticalAxisIndex = index;

            return chartSeries;
        }

        /// <summary>
        /// Sets the Aggregation function
        /// </summary>
        /// <param name="chartSeries">The chart series.</param>
        /// <param name="aggregation">The Aggregation function.</param>
        public static ChartSerie SetAggregationFunction(this ChartSerie chartSeries, AggregationFunction aggregation)
        {
            ValidationHelper.IsNotNull(chartSeries);
            // The data source must be set. Sources that are neither scalar kind are left unchanged
            // without error.
            ValidationHelper.IsNotNull(chartSeries.DataSource);

            if (chartSeries.DataSource is ScalarTimeSeriesDataSource timeSeriesDataSource)
            {
                timeSeriesDataSource.Aggregation = aggregation;
            }
            else if (chartSeries.DataSource is UDScalarTimeSeriesDataSource udsTimeSeriesDataSource)
            {
                udsTimeSeriesDataSource.Aggregation = aggregation;
            }

            return chartSeries;
        }

        /// <summary>
        /// Sets the Aggregation period
        /// </summary>
        /// <param name="chartSeries">The chart series.</param>
        /// <param name="aggregationPeriod">The aggregation Period.</param>
        public static ChartSerie SetAggregationPeriod(this ChartSerie chartSeries, TimeSpan aggregationPeriod)
        {
            ValidationHelper.IsNotNull(chartSeries);
            // Unlike the other data source setters, this one also reaches
            // ScalarIndicatorDataSource. Any other source type is left unchanged.
            ValidationHelper.IsNotNull(chartSeries.DataSource);

            if (chartSeries.DataSource is ScalarTimeSeriesDataSource timeSeriesDataSource)
            {
                timeSeriesDataSource.AggregationPeriod = aggregationPeriod;
            }
            else if (chartSeries.DataSource is UDScalarTimeSeriesDataSource udsTimeSeriesDataSource)
            {
                udsTimeSeriesDataSource.AggregationPeriod = aggregationPeriod;
            }
            else if (chartSeries.DataSource is ScalarIndicatorDataSource indicatorSource)
            {
                indicatorSource.AggregationPeriod = aggregationPeriod;
            }

            return chartSeries;
        }

        /// <summary>
        /// Sets the data scale
        /// </summary>
        /// <param name="chartSeries">The chart series.</param>
        /// <param name="dataScale">The data Scale.</param>
        public static ChartSerie SetDataScale(this ChartSerie chartSeries, double dataScale)
        {
            ValidationHelper.IsNotNull(chartSeries);
            // Only the two scalar time series source kinds take a scale. Other sources are ignored
            // silently.
            ValidationHelper.IsNotNull(chartSeries.DataSource);

            if (chartSeries.DataSource is ScalarTimeSeriesDataSource timeSeriesDataSource)
            {
                timeSeriesDataSource.DataScale = dataScale;
            }
            else if (chartSeries.DataSource is UDScalarTimeSeriesDataSource udsTimeSeriesDataSource)
            {
                udsTimeSeriesDataSource.DataScale = dataScale;
            }

            return chartSeries;
        }

        /// <summary>
        /// Sets the data offset
        /// </summary>
        /// <param name="chartSeries">The chart series.</param>
        /// <param name="dataOffset">The data Offset.</param>
        public static ChartSerie SetDataOffset(this ChartSerie chartSeries, double dataOffset)
        {
            ValidationHelper.IsNotNull(chartSeries);
            // Only the two scalar time series source kinds take an offset. Other sources are
            // ignored silently.
            ValidationHelper.IsNotNull(chartSeries.DataSource);

            if (chartSeries.DataSource is ScalarTimeSeriesDataSource timeSeriesDataSource)
            {
                timeSeriesDataSource.DataOffset = dataOffset;
            }
            else if (chartSeries.DataSource is UDScalarTimeSeriesDataSource udsTimeSeriesDataSource)
            {
                udsTimeSeriesDataSource.DataOffset = dataOffset;
            }

            return chartSeries;
        }

        /// <summary>
        /// Extends the last value of the serie.
        /// </summary>
        /// <param name="chartSeries">The chart series.</param>
        /// <param name="extendLastValue">if set to <c>true</c> [extend last value].</param>
        public static ChartSerie ExtendLastValue(this ChartSerie chartSeries, bool extendLastValue = true)
        {
            ValidationHelper.IsNotNull(chartSeries);
            // Only the two scalar time series source kinds take this flag. Other sources are
            // ignored silently.
            ValidationHelper.IsNotNull(chartSeries.DataSource);

            if (chartSeries.DataSource is ScalarTimeSeriesDataSource timeSeriesDataSource)
            {
                timeSeriesDataSource.ExtendLastValue = extendLastValue;
            }
            else if (chartSeries.DataSource is UDScalarTimeSeriesDataSource udsTimeSeriesDataSource)
            {
                udsTimeSeriesDataSource.ExtendLastValue = extendLastValue;
            }

            return chartSeries;
        }

        /// <summary>
        /// Shows the chart in legend.
        /// </summary>
        /// <param name="chartSeries">The chart series.</param>
        /// <param name="showInLegend">if set to <c>true</c> [show in legend].</param>
        public static ChartSerie ShowInLegend(this ChartSerie chartSeries, bool showInLegend = true)
        {
            ValidationHelper.IsNotNull(chartSeries);

            chartSeries.ShowInLegend = showInLegend;

            return chartSeries;
        }

        /// <summary>
        /// Adds the children time series, used to add automatically time series with are bounded to the data a time series.
        /// An example would be the critical threshold (level)
        /// associated to a time series should be display.
        /// </summary>
        /// <param name="chartSeries">The chart series.</param>
        /// <param name="group">The group.</param>
        /// <param name="timeSeries">The time series.</param>
        public static void AddChildrenTimeSeries(this ChartSerie chartSeries, ChartGroup group, ScalarTimeSeries timeSeries)
        {
            // This returns void, so it cannot be chained like the setters. Each child is added to
            // the group as a gray dotted threshold series. It reuses the parent's series type and
            // opacity and is named after the child series.
            foreach (var serie in RetrieveAdditionalTimeSeries(timeSeries))
            {
                // A reference that is missing, or that has no instance, yields null and is skipped
                // here.
                if (serie is not null)
                {
                    if (group.CreateScalarTimeSeries(serie, ChartDataStyleType.Threshold, chartSeries.Style?.SeriesType, "gray", chartSeries.Style?.Opacity, serie.Name, dashStyle: DashStyle.Dot).
                         DataSource is UDScalarTimeSeriesDataSource udsSerie)
                    {
                        // Threshold lines of the UD kind are not carried past their last sample.
                        udsSerie.ExtendLastValue = false;
                    }
                }
            }
        }

        /// <summary>
        /// The yield order sets the order in which the children are created in the group: critical
        /// upper, warning upper, critical lower, warning lower, then target.
        /// </summary>
        private static IEnumerable<ScalarTimeSeries> RetrieveAdditionalTimeSeries(ScalarTimeSeries timeSeries)
        {
            yield return timeSeries.CriticalUpperThresholdReference?.Instance;
            yield return timeSeries.WarningUpperThresholdReference?.Instance;
            yield return timeSeries.CriticalLowerThresholdReference?.Instance;
            yield return timeSeries.WarningLowerThresholdReference?.Instance;
            yield return timeSeries.TargetReference?.Instance;
        }
    }
}
