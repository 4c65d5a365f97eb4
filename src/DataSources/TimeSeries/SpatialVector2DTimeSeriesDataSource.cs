/*
 * Renders a two-dimensional vector spatial time series as a raster image, optionally filled with
 * colors and overlaid with vectors. The flow matches the scalar source. Samples are cut to the
 * configured layer, forecast samples stay forecasts and missing ones become missing markers. A
 * color scale is then chosen by name and a value range built before the processor draws the image.
 * It differs in that an unknown color scale is an error, and the range comes from vector
 * magnitudes rather than raw values.
 */
using Lordetro.Em2s.Application.Entities;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Influx.TimeSeries;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.DataServices;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Spatial;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Client
{
    [DataContract(Name = "SpatialVector2DTimeSeriesDataSource", Namespace = ApiConstants.WebServiceNamespace)]
    public class SpatialVector2DTimeSeriesDataSource : SpatialTimeSeriesDataSource
    {
        [DataMember]
        public bool FillWithColors { get; set; } = true;

        [DataMember]
        public bool ShowVectors { get; set; } = true;

        [DataMember]
        public int VectorSpacing { get; set; } = 4;

        [DataMember]
        public string VectorColor { get; set; } = "#FFFFFF";

        public SpatialVector2DTimeSeriesDataSource()
        {
        }

        public SpatialVector2DTimeSeriesDataSource(SpatialVector2DTimeSeries timeSeries)
            : this()
        {
            TimeSeriesId = timeSeries.Id;
        }

        /// <summary>
        /// Passed straight to the processor's ScaleVector option; off unless set.
        /// </summary>
        [DataMember]
        public bool ScaleVector { get; set; } = false;


        public override RasterImageResult GetData(IDataSourceContext context, DataSourceIntervalQuery query)
        {
            // The cast throws if the resolved series is not a vector series.
            SpatialVector2DTimeSeries timeSeries = (SpatialVector2DTimeSeries)GetTimeSeries(context);
            // Each non-missing sample is cut to LayerLevel; forecast samples are rebuilt so they
            // keep their forecast data.
            var dataSamples =
                ClientDataLoader.GetDataSamples(
                        ConvertToClientDataSampleQuery(context, query), timeSeries)
                    .Select(ds => !ds.IsMissing
                    ? ds is ForecastDataSample<SpatialVector2DField> forecast
                        ? new ForecastDataSample<SpatialVector2DField>(forecast.Forecast, ds.DuplicateWithValue(ds.Value.ExtractLayer(LayerLevel)))
                        : ds.DuplicateWithValue(ds.Value.ExtractLayer(LayerLevel))
                    : DataSampleHelper.CreateMissing<SpatialVector2DField>(ds.Time))
                    .ToList();

            // The default is stored on this instance, so it persists after the call.
            if (this.ColorModelName is null)
                this.ColorModelName = "Rainbow";

            // SingleOrDefault throws if two scales match the name ignoring case.
            var colorScale = context.GetRequiredService<IExecutionEntityStore>().GetEntities<ColorScale>().SingleOrDefault(e => e.ColorIdentifier.Equals(this.ColorModelName, StringComparison.OrdinalIgnoreCase));
            // Unlike the scalar source, a missing color scale stops rendering here.
            if (colorScale == null)
            {
                throw new InvalidOperationException($"Invalid color scale '{this.ColorModelName}'");
            }

            NumericalExtrema extrema = GetDefaultExtrema(timeSeries.Quantity);
            var validSamples = dataSamples.Where(sample => sample.IsValidAndNotMissing());
            // The range uses modulus values, so a vector (3, 4) counts as 5. Example: moduli of 1
            // and 5 across samples give a range of 1 to 5 before display-unit scaling.
            if (this.AutoRange && validSamples.Any())
            {
                double? min = validSamples.Min(d => d.Value.GetMinimumModulusValue());
                double? max = validSamples.Max(d => d.Value.GetMaximumModulusValue());
                if (min != null && max != null)
                {
                    extrema = NumericalExtrema.Create(min.Value, max.Value).ScaleToDisplayUnit(timeSeries.Quantity);
                }
            }
            ColorizerInterpoler colorizerInterpoler = ColorizerInterpoler
                .Create(this.DiscreteScale, this.IsLogarithmic, this.ReverseScale, colorScale)
                .WithExtrema(extrema);


            // The extrema go to the processor as well as the colorizer, and a zero or negative
            // resolution falls back to 1000.
            var processor = new RasterSpatialVectorImageProcessor(timeSeries, colorizerInterpoler) { HideLowerValues = this.HideLowerValues, HideUpperValues = this.HideUpperValues, MaximumBitmapResolution = this.MaximumBitmapResolution > 0 ? this.MaximumBitmapResolution : 1000,
                FillWithColors = FillWithColors, ShowVectors = ShowVectors, ScaleVector = ScaleVector, VectorSpacing = VectorSpacing}
                .WithExtrema(extrema)
                .WithOuterVectorColor(VectorColor)
                .WithQuantity(timeSeries.Quantity)
                .WithUpperThreshold(UpperThreshold)
                .WithLowerThreshold(LowerThreshold)
                .WithOuterBorderWidth(OuterBorderWidth)
                .WithOuterBorderColor(OuterBorderColor);

            return processor.ProcessDataSamples(dataSamples, 255);
        }
    }
}
