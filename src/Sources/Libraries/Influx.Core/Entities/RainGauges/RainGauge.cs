/*
 * Abstract rain gauge that derives extra per-gauge series from the singleton PluviometerSetting's
 * spatial data entries, alongside its own precipitation series. On save it attaches or completes
 * one scalar series per entry. Each is tagged by method type and input id and computed by a circle
 * filter centred on the gauge's location. When building client details, it finds those series
 * again by the same tag and records each one's TimeMode in a per-instance dictionary. That mode
 * then decides whether a chart series is drawn as measure, forecast or both. The chart groups are
 * a fixed-range reversed column group, a summed group and a fault group.
 */
using System.Collections.Generic;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities
{
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(RainGauge))]
    [DataContract(Name = nameof(RainGauge), Namespace = NamespaceConstant.Value)]
    public abstract class RainGauge : Sensor, ILocalizedEntityWithScalarValue
    {
        /// <summary>
        /// Slot 0 takes the method type and slot 1 the input series id, which formats as empty when
        /// there is no input series.
        /// </summary>
        private const string RainGaugeSettingTag = "[RainGaugeSetting]SpatialDataTimeSeries_{0}_{1}";

        public abstract ScalarTimeSeries PrecipitationTimeSeries
        {
            get;
            set;
        }

        /// <summary>
        /// Filled by GetSpatialDataTimeSeries and read by GetChartSeries, so the spatial series
        /// must be looked up before charting. Entries are never removed, and the first mode
        /// recorded for an id wins.
        /// </summary>
        private readonly Dictionary<Guid, TimeMode> dataTypeByTimeSeries = [];

        public ScalarTimeSeries ScalarValueTimeSeries
        {
            get => this.PrecipitationTimeSeries;
        }

        /// <summary>
        /// Recent data is judged on the precipitation series alone.
        /// </summary>
        public override bool HasRecentData(DateTime time)
        {
            return this.InstantDisplayValidity.HasRecentData(time, this.PrecipitationTimeSeries);
        }

        /// <summary>
        /// Finds the mapping owned by this gauge whose tag matches the entry; SingleOrDefault gives
        /// null when none matches and throws if two do.
        /// </summary>
        public AttachedScalarTimeSeriesMapping GetRainSeries(SpatialDataTimeSeries spatialseries, IEnumerable<EntityBase> entities)
        {
            string rainSeriesTag = GetRainSeriesTag(spatialseries);
            return entities.OfType<AttachedScalarTimeSeriesMapping>().SingleOrDefault(e => e.OwnerEntity == this && e.Tag == rainSeriesTag);
        }

        /// <summary>
        /// Save and chart lookup both use this tag, which keeps them matched; e.g. method type M
        /// and input id G give "[RainGaugeSetting]SpatialDataTimeSeries_M_G".
        /// </summary>
        public string GetRainSeriesTag(SpatialDataTimeSeries spatialseries)
        {
            return RainGaugeSettingTag.FormatCurrentCulture(spatialseries.MethodType, spatialseries.InputTimeSeries?.Id);
        }

        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);

            var repository = context.Repository;

            var timeseries = context.GetEntities<SpatialTimeSeries>();
            var setting = repository.GetSingletonEntity<PluviometerSetting>();

            // Nothing is attached without a location, since the filter is centred on it, or when
            // the setting is missing or has no entries.
            if (this.Location != null && setting?.SpatialDataTimeSeries != null && setting.SpatialDataTimeSeries.Any())
            {
                var quantity = context.GetStandardQuantity(StandardQuantities.Precipitation);

                foreach (var dataTimeSeries in setting.SpatialDataTimeSeries)
                {
                    // Circle of the entry's configured radius around this gauge.
                    var spatialFilter = new SpatialDoubleToScalarInstantCircleFilter
                    {
                        CircleRayLength = dataTimeSeries.CircleRadius,
                        CircleCenter = this.Location,
                    };

                    var attachedEntityTag = AttachedEntityTag.Create(
                        this.GetRainSeriesTag(dataTimeSeries),
                        LocalizableString.FromString(dataTimeSeries.Name));

                    ScalarTimeSeries series = null;
                    // True means a new series was attached; otherwise the series already attached
                    // under the tag is fetched so it can be completed.
                    var isAdded = context.Repository.TryAttachScalarTimeSeries(this, attachedEntityTag, out series);

                    if (!isAdded)
                    {
                        series = context.GetAttachedSeries(this, attachedEntityTag.Name);
                    }

                    // Each assignment applies only where the series lacks that setting, so an
                    // existing series keeps its configured quantity, name and method; the method
                    // is only built when needed.
                    series.AssignStandardQuantityIfNotConfigured(quantity)
                        .AssignNameIfNotConfigured(dataTimeSeries.Name)
                        .AssignComputeMethodIfNotConfigured(() =>
                            new SpatialDoubleToScalarInstantMethod
                            {
                                Filter = spatialFilter,
                                InputTimeSeries = dataTimeSeries.InputTimeSeries,
                                MethodType = dataTimeSeries.MethodType
                            });

                    // Only series that were already attached are passed to Update.
                    if (!isAdded)
                    {
                        context.Repository.Update(series);
                    }
                }
            }
        }

        /// <summary>
        /// Precipitation groups go on the main chart first, then the fault group.
        /// </summary>
        protected override void PopulateClientEntityDetails(ClientCompositionContext context, EntityDetails details)
        {
            base.PopulateClientEntityDetails(context, details);

            this.BuildPrecipitationCharts(context, details.MainChart);
            this.BuildFaultChart(details.MainChart);
        }

        /// <summary>
        /// Uses the same guard as saving, so a gauge without location or spatial entries gets an
        /// empty list; mappings with no series are skipped.
        /// </summary>
        private List<ScalarTimeSeries> GetSpatialDataTimeSeries(ClientCompositionContext context)
        {
            var setting = context.EntityStore.GetSingleton<PluviometerSetting>();
            List<ScalarTimeSeries> spatialDataTimeSeries = [];

            if (this.Location != null && setting?.SpatialDataTimeSeries != null && setting.SpatialDataTimeSeries.Any())
            {
                foreach (var dataTimeSeries in setting.SpatialDataTimeSeries)
                {
                    var attachedMappingSeries = this.GetRainSeries(dataTimeSeries, context.EntityStore.GetEntities<AttachedScalarTimeSeriesMapping>());
                    if (attachedMappingSeries?.TimeSeries != null)
                    {
                        spatialDataTimeSeries.Add(attachedMappingSeries.TimeSeries);
                        // The check stops Add from throwing when the same series is met on a later
                        // call.
                        if (!this.dataTypeByTimeSeries.ContainsKey(attachedMappingSeries.TimeSeries.Id))
                        {
                            this.dataTypeByTimeSeries.Add(attachedMappingSeries.TimeSeries.Id, dataTimeSeries.DataType);
                        }
                    }
                }
            }

            return spatialDataTimeSeries;
        }

        private void BuildPrecipitationCharts(ClientCompositionContext context, Chart chart)
        {
            List<ScalarTimeSeries> spatialDataTimeSeries = this.GetSpatialDataTimeSeries(context);

            this.BuildPrecipitationChart(chart, spatialDataTimeSeries);
            this.BuildIncrementalPrecipitationChart(chart, spatialDataTimeSeries);
        }

        private void BuildPrecipitationChart(Chart chart, List<ScalarTimeSeries> spatialDataTimeSeries)
        {
            if (this.PrecipitationTimeSeries == null)
            {
                return;
            }

            var group = chart.CreateGroup(EntitiesResources.Precipitation);

            // Default axes are replaced by one axis from 0 to 50 in stored units, converted to the
            // precipitation quantity's display unit, with auto-scale off and the axis reversed.
            group.VerticalAxis.Clear();
            const double maxValue = 50;
            var maxScaledValue = this.PrecipitationTimeSeries.Quantity.ScaleToDisplayUnit(maxValue);
            group.VerticalAxis.Add(new ChartVerticalAxis
            {
                Minimum = 0,
                Maximum = maxScaledValue,
                IsAutoScale = false,
                IsReverseAxis = true
            });

            // The gauge's own series is drawn as columns; spatial series follow in the same style
            // with no aggregation.
            this.AddChartSeries(group, this.PrecipitationTimeSeries, representationType: ChartSerieType.Column);
            this.BuildSpatialDataChartSeries(spatialDataTimeSeries, group, AggregationFunction.None, ChartSerieType.Column);
        }

        private IEnumerable<ChartSerie> GetChartSeries(ChartGroup group, ScalarTimeSeries timeSeries)
        {
            // A series with no recorded mode defaults to Observation; this includes the gauge's
            // own series unless it also came from a spatial mapping.
            if (!this.dataTypeByTimeSeries.TryGetValue(timeSeries.Id, out var timeMode))
            {
                timeMode = TimeMode.Observation;
            }

            switch (timeMode)
            {
                case TimeMode.Observation:
                    return (List<ChartSerie>)
                    [
                        group.CreateScalarTimeSeries(timeSeries, dataStyle: ChartDataStyleType.Measure),
                    ];
                case TimeMode.Forecast:
                    return (List<ChartSerie>)
                    [
                        group.CreateScalarTimeSeries(timeSeries, dataStyle: ChartDataStyleType.Forecast),
                    ];
                // Two chart series over the same data, one per style.
                case TimeMode.ObservationAndForecasting:
                    return (List<ChartSerie>)
                    [
                        group.CreateScalarTimeSeries(timeSeries, dataStyle: ChartDataStyleType.Measure),
                        group.CreateScalarTimeSeries(timeSeries, dataStyle: ChartDataStyleType.Forecast),
                    ];
                // Any other mode yields nothing, so that series is not charted.
                default:
                    return [];
            }
        }

        /// <summary>
        /// Only the overrides given are applied, to each chart series that GetChartSeries created.
        /// </summary>
        private void AddChartSeries(ChartGroup group, ScalarTimeSeries timeSeries, ChartSerieType? representationType = null, AggregationFunction? aggregationFunction = null)
        {
            foreach (var serie in this.GetChartSeries(group, timeSeries))
            {
                if (representationType.HasValue)
                {
                    serie.SetRepresentationType(representationType.Value);
                }

                if (aggregationFunction.HasValue)
                {
                    serie.SetAggregationFunction(aggregationFunction.Value);
                }
            }
        }

        /// <summary>
        /// Second group: same scaled 0 to 50 range, but auto-scale and orientation are not set, and
        /// values are summed.
        /// </summary>
        private void BuildIncrementalPrecipitationChart(Chart chart, List<ScalarTimeSeries> spatialDataTimeSeries)
        {
            if (this.PrecipitationTimeSeries == null)
            {
                return;
            }

            var group = chart.CreateGroup();

            group.VerticalAxis.Clear();
            const double maxValue = 50;
            var maxScaledValue = this.PrecipitationTimeSeries.Quantity.ScaleToDisplayUnit(maxValue);
            group.VerticalAxis.Add(new ChartVerticalAxis
            {
                Minimum = 0,
                Maximum = maxScaledValue,
            });

            this.AddChartSeries(group, this.PrecipitationTimeSeries, null, AggregationFunction.Sum);
            this.BuildSpatialDataChartSeries(spatialDataTimeSeries, group, AggregationFunction.Sum);
        }

        private void BuildSpatialDataChartSeries(List<ScalarTimeSeries> spatialDataTimeSeries, ChartGroup group, AggregationFunction aggregationFunction, ChartSerieType? chartSerieType = null)
        {
            // A null or empty list adds nothing.
            if ((spatialDataTimeSeries == null) || !spatialDataTimeSeries.Any())
            {
                return;
            }

            foreach (var ts in spatialDataTimeSeries)
            {
                this.AddChartSeries(group, ts, chartSerieType, aggregationFunction);
            }
        }

        /// <summary>
        /// Skipped only when both the fault and communication failure series are absent; they are
        /// drawn as measured step areas.
        /// </summary>
        private void BuildFaultChart(Chart chart)
        {
            if ((this.FaultTimeSeries == null) && (this.CommunicationFailureTimeSeries == null))
            {
                return;
            }

            chart
                .CreateGroup(EntitiesResources.DefaultAndAvailabilityChartGroupName)
                .AddTimeSeries(this.FaultTimeSeries, dataStyle: ChartDataStyleType.Measure, chartSerieType: ChartSerieType.StepArea)
                    .AddTimeSeries(this.CommunicationFailureTimeSeries, dataStyle: ChartDataStyleType.Measure, chartSerieType: ChartSerieType.StepArea);
        }
    }
}
