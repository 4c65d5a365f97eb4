/*
 * Starts a host on a 2×4 grid, a spatial series, a two-colour scale and a proactively cached WMS
 * raster layer. As a model would, it saves a missing field and then a field rising from west to
 * east, then waits for the cache to be written. It checks the validities the layer service reports
 * and the colours of the cached PNG.
 */
using System.Drawing;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Example;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.TimeSeries;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

// System.Drawing runs here through libgdiplus (System.Drawing.EnableUnixSupport in the project file).
#pragma warning disable CA1416

namespace FendaVia.Influx.Tests
{
    /// <summary>The raster images of spatial series (System.Drawing through libgdiplus).</summary>
    public class RasterImageTests
    {
        [Fact]
        public async Task WmsRasterLayerCachesAPngOfTheSavedFieldInTheColoursOfTheScale()
        {
            // Two rows by four columns; the four columns give the colour bands sampled below.
            var grid = new RectangularRegularySpacedSpatialGrid { Name = "Grid", Rows = 2, Columns = 4, HorizontalFirstPoint = 2, VerticalFirstPoint = 48, HorizontalIncrement = 0.1, VerticalIncrement = 0.1 };
            var field = new SpatialTimeSeries { Name = "Rain field", SpatialGrid = grid, Source = new ModelSpatialDataSource() };
            var scale = new ColorScale { Name = "Blue to red", ColorIdentifier = "BlueRed", Values = { new ColorScaleValue(0, 255, 0, 0, 255), new ColorScaleValue(1, 255, 255, 0, 0) } };
            var layer = new SpatialWmsRasterLayer { Name = "Rain layer", SpatialTimeSeries = field, ColorScale = scale, CacheStrategy = SpatialWmsRasterLayerCache.ProActiveCache, Maximum = 3, LayerLevel = 1 };
            ModuleHost host = await ModuleHostRun.StartOnAsync(grid, field, scale, layer);
            try
            {
                var series = host.ServiceProvider.GetRequiredService<IExecutionEntityStore>().GetEntity<SpatialTimeSeries>(field.Id);
                DateTime time = DateTimeHelper.UtcNowInSeconds.AddMinutes(-5);
                // Indexed [x, y]; both rows of column x hold x, so the values run 0, 1, 2, 3 from
                // west to east.
                var value = new SpatialField(4, 2);
                for (int x = 0; x < 4; x++)
                {
                    value[x, 0] = value[x, 1] = x;
                }
                // Saved as a model saves its output: a missing field, then one rising from west (0) to east (3).
                using (var dispatcher = host.ServiceProvider.GetRequiredService<IComputeDispatcherFactory>().Create("Rain model"))
                {
                    series.Source.SaveDataSamples(new[] { InfluxDataSampleHelper.CreateMissing<SpatialField>(time.AddMinutes(-10)), InfluxDataSampleHelper.CreateRaw(time, value) });
                    // Appends a compute notice for the span from the missing sample to the valid
                    // one; the dispatcher is disposed when the block ends.
                    dispatcher.AppendObservedCompute(time.AddMinutes(-10), time, series);
                }
                string cache = Path.Combine(InfluxEnvironment.DataDirectory, "SpatialWmsRasterCache");
                // The cache's XML file is named from the layer Id and the sample time to the
                // second.
                string xml = Path.Combine(cache, $"{layer.Id}_{time:yyyyMMdd-HHmmss}.xml");
                // The proactive cache writes in the background, so the test waits up to 10 seconds
                // for the XML.
                await ModuleHostRun.WaitUntilAsync(() => File.Exists(xml), TimeSpan.FromSeconds(10));

                RasterImageResult result = host.ServiceProvider.GetRequiredService<ISpatialWmsRasterLayerService>().GetRasterData(layer.Id, time);
                // Last is the valid sample, whose PNG is opened from the cache's Images folder.
                using var image = new Bitmap(Path.Combine(cache, "Images", result.Data.Last().ImageFileName));

                Assert.True(File.Exists(xml));
                Assert.Equal(new[] { ClientDataSampleValidity.Missing, ClientDataSampleValidity.Valid }, result.Data.Select(d => d.Validity));
                // Width/8, 3/8 and 7/8 are the centres of columns 0, 1 and 3. With the layer's
                // Maximum of 3, column 0 sits at the blue end and column 3 at the red end. Column
                // 1 is one third along, giving red 255/3 = 85 and blue 255·2/3 = 170.
                Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(image.Width / 8, image.Height / 2).ToArgb());
                Assert.Equal(Color.FromArgb(85, 0, 170).ToArgb(), image.GetPixel(image.Width * 3 / 8, image.Height / 2).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), image.GetPixel(image.Width * 7 / 8, image.Height / 2).ToArgb());
            }
            finally
            {
                host.Close();
            }
        }
    }
}
