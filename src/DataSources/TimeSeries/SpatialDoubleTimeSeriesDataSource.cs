/*
 * Renders a scalar spatial time series as a colored raster image. GetData loads the series through
 * the base class and fetches samples for the query. It reduces each non-missing sample to the
 * configured layer and turns each missing one into a missing marker at the same time. It then
 * picks a color scale by name and takes the value range from the quantity's default or, with
 * AutoRange, from the valid samples. Samples and colorizer then go to a raster processor.
 */
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Influx.TimeSeries;
using FendaVia.Em2s.TimeSeries;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.DataServices;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Spatial;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Client
{
    [DataContract(Name = "SpatialDoubleTimeSeriesDataSource", Namespace = ApiConstants.WebServiceNamespace)]
    public class SpatialDoubleTimeSeriesDataSource : SpatialTimeSeriesDataSource
    {
        public SpatialDoubleTimeSeriesDataSource()
        {
        }
        public SpatialDoubleTimeSeriesDataSource(SpatialTimeSeries timeSeries)
            : this()
        {
            TimeSeriesId = timeSeries.Id;
        }
        public override RasterImageResult GetData(IDataSourceContext context, DataSourceIntervalQuery query)
        {
            // The cast throws if the resolved series is a different time series type.
            SpatialTimeSeries timeSeries = (SpatialTimeSeries)GetTimeSeries(context);
            // Forecast samples are rebuilt as forecast samples, so their forecast data survives
            // the layer extraction.
            List<DataSample<SpatialField>> dataSamples =
                ClientDataLoader.GetDataSamples(
                        ConvertToClientDataSampleQuery(context, query), timeSeries)
                    .Select(ds => !ds.IsMissing
                                ? ds is ForecastDataSample<SpatialField> forecast
                                    ? new ForecastDataSample<SpatialField>(forecast.Forecast, ds.DuplicateWithValue(ds.Value.ExtractLayer(LayerLevel)))
                                    : ds.DuplicateWithValue(ds.Value.ExtractLayer(LayerLevel))
                                : DataSampleHelper.CreateMissing<SpatialField>(ds.Time))
                    .ToList();

            // The default is written back to the property, so it stays on this instance after the
            // call.
            if (this.ColorModelName is null)
                this.ColorModelName = "Rainbow";

            // SingleOrDefault throws if two scales match the name ignoring case and gives null if
            // none does; here a null scale is passed on to the colorizer rather than rejected.
            ColorScale? colorScale = context.GetRequiredService<IExecutionEntityStore>().GetEntities<ColorScale>().SingleOrDefault(e => e.ColorIdentifier.Equals(this.ColorModelName, StringComparison.OrdinalIgnoreCase));
            NumericalExtrema extrema = GetDefaultExtrema(timeSeries.Quantity);
            var validSamples = dataSamples.Where(sample => sample.IsValidAndNotMissing());
            // Example: sample minima 2 and 5 with maxima 9 and 12 give a range of 2 to 12 before
            // it is scaled to the display unit.
            if (this.AutoRange && validSamples.Any())
            {
                double? min = validSamples.Min(d => d.Value.GetMinimumValue());
                double? max = validSamples.Max(d => d.Value.GetMaximumValue());
                if (min != null && max != null)
                {
                    extrema = NumericalExtrema.Create(min.Value, max.Value).ScaleToDisplayUnit(timeSeries.Quantity);
                }
            }
            ColorizerInterpoler colorizerInterpoler = ColorizerInterpoler
                .Create(this.DiscreteScale, this.IsLogarithmic, this.ReverseScale, colorScale)
                .WithExtrema(extrema); ;
            // A zero or negative MaximumBitmapResolution falls back to 1000.
            var processor = new RasterSpatialDoubleImageProcessor(timeSeries, colorizerInterpoler) { HideLowerValues = this.HideLowerValues, HideUpperValues = this.HideUpperValues, MaximumBitmapResolution = this.MaximumBitmapResolution > 0 ? this.MaximumBitmapResolution : 1000 }
                .WithQuantity(timeSeries.Quantity)
                .WithUpperThreshold(this.UpperThreshold)
                .WithLowerThreshold(this.LowerThreshold)
                .WithOuterBorderColor(this.OuterBorderColor)
                .WithOuterBorderWidth(this.OuterBorderWidth);
            return processor.ProcessDataSamples(dataSamples, 255);
        }
    }
}
