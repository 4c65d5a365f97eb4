using System;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Spatial
{
    /// <summary>
    ///     Spatial service to create and interoggate cached rater image.
    /// </summary>
    public interface ISpatialWmsRasterLayerService : IService
    {
        /// <summary>
        ///     Get information about generated raster.
        /// </summary>
        /// <param name="layerId">Spaatial layer id that generate raster</param>
        /// <param name="time">Time at which raster has be calculated</param>
        /// <limitations>Raster is updated only for tasks running in real time.</limitations>
        /// <returns>Information about generated raster (null if no raster generated)</returns>
        RasterImageResult GetRasterData(Guid layerId, DateTime time);

        /// <summary>
        ///     Get last processed data sample time.
        /// </summary>
        /// <param name="layerId"></param>
        /// <returns></returns>
        DateTime GetLastProcessedDataSampleTime(Guid layerId);

        /// <summary>
        ///     Get the content of a cached raster image.
        /// </summary>
        /// <param name="cachedImageFileName">The file name of the cached image.</param>
        /// <returns>The image content.</returns>
        byte[] GetImageContent(string cachedImageFileName);
    }
}
