/*
 * A chart series bound either to a scalar time series or to a scalar indicator for one entity,
 * plus its display settings. Every data constructor chains to the parameterless one, so each
 * series starts on vertical axis 0 with a fresh style before its name and DataSource are set.
 * WithMultiScenarioDisplay and Clone return series ready for further chained configuration.
 */
using Force.DeepCloner;
using FendaVia.Em2s;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Indicators;
using System.Text.Json.Serialization;
using System.Text.Json;
using Lordetro.Em2s.Application.TimeSeries;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Client
{
    public class ChartSerie : UIElement
    {
        private readonly ScalarTimeSeries timeSeries;
        private readonly ScalarIndicator indicator;
        private readonly IEntityBase indicatorEntity;

        public ChartSerie()
        {
            this.VerticalAxisIndex = 0;
            this.Style = new ChartSerieStyle();
        }

        public ChartSerie(LocalizableString title)
            : this()
        {
            this.LocalizableName = title;
        }

        /// <summary>
        /// The name defaults to the time series name, and the data source wraps the same time
        /// series.
        /// </summary>
        public ChartSerie(ScalarTimeSeries timeSeries)
            : this()
        {
            ValidationHelper.IsNotNull(timeSeries);
            this.Name = timeSeries.Name;
            this.timeSeries = timeSeries;
            this.DataSource = new UDScalarTimeSeriesDataSource(timeSeries);
        }

        /// <summary>
        /// The name comes from the entity, not the indicator, and the data source is keyed by the
        /// entity Id. indicatorEntity is dereferenced without validation.
        /// </summary>
        public ChartSerie(ScalarIndicator indicator, IEntityBase indicatorEntity)
            : this()
        {
            this.Name = indicatorEntity.Name;
            this.indicator = indicator;
            this.indicatorEntity = indicatorEntity;
            this.DataSource = new ScalarIndicatorDataSource(indicator, indicatorEntity.Id);
        }


        public string StackedGroup { get; set; }

        public ChartSerieStyle Style { get; set; }

        public int VerticalAxisIndex { get; set; }

        public string StyleName { get; set; }

        public string DisplayName { get; set; }

        public bool? Extendable { get; set; }

        public bool? HideMarker { get; set; }

        public bool? ShowInLegend { get; set; }

        public bool? Selectable { get; set; }

        public bool? Readonly { get; set; }

        public string RepresentationType { get; set; }

        /// <summary>
        /// Only data sources that implement IMultiScenarioDisplayDataSource are switched on; any
        /// other source is left unchanged. The same instance is returned so calls can be chained.
        /// </summary>
        public ChartSerie WithMultiScenarioDisplay()
        {
            if (this.DataSource is IMultiScenarioDisplayDataSource datasource)
                datasource.MultiScenarioDisplay = true;
            return this;
        }

        #region Copy object

        /// <summary>
        /// ShallowClone from Force.DeepCloner copies fields one level deep. DataSource and Style
        /// are copied separately, so changing them on the clone does not alter the original's
        /// objects, but anything those objects reference stays shared.
        /// </summary>
        public ChartSerie Clone()
        {
            var obj = this.ShallowClone();
            obj.DataSource = this.DataSource.ShallowClone();
            obj.Style = this.Style.ShallowClone();
            return obj;
        }

        #endregion
    }
}
