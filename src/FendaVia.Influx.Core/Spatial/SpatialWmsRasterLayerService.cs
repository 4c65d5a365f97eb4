namespace FendaVia.Influx.Spatial;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.DataServices;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Implémentation par défaut du service de gestion des couches raster.
/// </summary>
public class SpatialWmsRasterLayerService : ISpatialWmsRasterLayerService, IService
{
    private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
    /// <summary>
    /// Fixed tracker id: registration, GetChanges and CommitChangeSet must use the same id.
    /// </summary>
    private readonly Guid timeSeriesTrackerId = new("3F492EAB-E7C3-4584-84F0-20FA965CB24F");
    private readonly ITimeSeriesTrackerManager timeSeriesTrackerManager;
    private readonly IExecutionEntityStore entityStore;
    private const string CacheFolderName = "SpatialWmsRasterCache";
    private const string ImagesFolderName = "Images";
    private List<LayerItem> layers;
    private readonly CancellationTokenSource cancellationTokenSource = new();
    /// <summary>
    /// Milliseconds between two polls of the tracker, so changes are handled about once per second.
    /// </summary>
    private readonly int loopDelay = 1000;
    private Task task;
    private readonly object cacheAccessSync = new();
    private readonly string cacheDirectory;
    private readonly string cacheImagesDirectory;
    /// <summary>
    /// Initialise une nouvelle instance de la classe <see cref="SpatialWmsRasterLayerService"/>.
    /// </summary>
    /// <param name="timeSeriesTrackerManager">Instance du gestionnaire de séries chronologiques.</param>
    /// <param name="entityStore">Instance de la zone de stockage des entités.</param>
    public SpatialWmsRasterLayerService(ITimeSeriesTrackerManager timeSeriesTrackerManager, IExecutionEntityStore entityStore)
    {
        this.timeSeriesTrackerManager = timeSeriesTrackerManager;
        this.entityStore = entityStore;
        this.cacheDirectory = Path.Combine(InfluxEnvironment.DataDirectory, SpatialWmsRasterLayerService.CacheFolderName);
        this.cacheImagesDirectory = Path.Combine(cacheDirectory, SpatialWmsRasterLayerService.ImagesFolderName);
    }



    /// <inheritdoc/>
    public void Start()
    {
        // Layers without a spatial series or color scale are never served: GetRasterData and
        // GetLastProcessedDataSampleTime throw for their ids, as Single finds no match.
        layers = [.. entityStore.Entities.OfType<SpatialWmsRasterLayer>()
            .Where(l => l.SpatialTimeSeries is not null && l.ColorScale is not null)
            .Select(l => new LayerItem(l))];

        List<LayerItem> cachedlayers = [.. layers.Where(l => l.CacheStrategy != SpatialWmsRasterLayerCache.NoCache)];

        // Folders, tracker registration and the loop exist only when some layer caches; ClearCache
        // relies on this, as Max throws on an empty layer list. The first clear removes files from
        // earlier runs older than their cache duration.
        if (cachedlayers.Count > 0)
        {
            PathHelper.CreateDirectoriesIfNotExists(cacheDirectory);
            PathHelper.CreateDirectoriesIfNotExists(cacheImagesDirectory);
            timeSeriesTrackerManager.RegisterDependencies(timeSeriesTrackerId, cachedlayers.Select(l => l.Layer.SpatialTimeSeries), false);
            ClearCache();
            task = Task.Factory.StartNew(() => BackgroundTask());
        }
    }

    /// <inheritdoc/>
    public void Stop()
    {
        if (task is not null)
        {
            // WaitOne returns as soon as cancellation is signalled, so the loop ends after its
            // current pass.
            cancellationTokenSource.Cancel();
            task.Wait();
        }
    }

    /// <summary>
    /// Dessine l'image d'une couche à la date spécifiée.
    /// </summary>
    /// <param name="layerId">Code unique de la couche.</param>
    /// <param name="time">Date à laquelle l'image est nécessaire.</param>
    /// <returns>Renvoi l'image et les métadonnées associées.</returns>
    public RasterImageResult GetRasterData(Guid layerId, DateTime time)
    {
        LayerItem layerItem = layers.Single(l => l.LayerId == layerId);

        if (layerItem.CacheStrategy != SpatialWmsRasterLayerCache.NoCache)
        {
            switch (layerItem.Layer.DataSamplesType)
            {
                case DataSamplesTypes.HindcastAndForecast:
                    // For cached hindcast-and-forecast layers, a time after the last known sample
                    // is moved back to it, so such requests share that sample's cache file.
                    if (time > layerItem.TimeOfTheLastDataSample)
                    {
                        time = layerItem.TimeOfTheLastDataSample;
                    }

                    break;
                default:
                    break;
            }
        }

        return LoadRasterData(layerItem, time);
    }

    /// <summary>
    /// Lit le contenu d'une image précédemment stockée dans le cache.
    /// </summary>
    /// <param name="cachedImageFileName">Nom du fichier de l'image dans le cache.</param>
    /// <returns>Contenu binaire du fichier spécifiée.</returns>
    public byte[] GetImageContent(string cachedImageFileName)
    {
        // The resolved path must stay inside the images folder; the trailing separator stops a
        // sibling folder sharing the prefix, e.g. "Images2", from matching. Names leaving the
        // folder and missing files both throw FileNotFoundException.
        string fullpath = Path.GetFullPath(Path.Combine(cacheImagesDirectory, cachedImageFileName));
        string rootPath = Path.GetFullPath(cacheImagesDirectory) + Path.DirectorySeparatorChar;

        if (!fullpath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase) || !File.Exists(fullpath))
        {
            throw new FileNotFoundException(fullpath);
        }

        return File.ReadAllBytes(fullpath);
    }

    public DateTime GetLastProcessedDataSampleTime(Guid layerId)
    {
        LayerItem layerItem = layers.Single(l => l.LayerId == layerId);

        // Only cached layers track the last sample time.
        if (layerItem.CacheStrategy == SpatialWmsRasterLayerCache.NoCache)
        {
            throw new InvalidOperationException();
        }

        return layerItem.TimeOfTheLastDataSample;
    }

    /// <summary>
    /// Implémentation du thread principal.
    /// </summary>
    private void BackgroundTask()
    {
        // Errors are logged and the loop goes on with the next poll.
        while (!cancellationTokenSource.Token.WaitHandle.WaitOne(loopDelay))
        {
            try
            {

                if (ProcessTrackerChanges())
                {
                    ClearCache();
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceError(StringHelper.FormatCurrentCulture(SpatialResources.SpatialWmsRasterLayerServiceBackgroundTaskFailure, ex.Message));
                TraceSource.TraceError(ex.ToString());
            }
        }
    }

    /// <summary>
    /// Méthode de traitement d'un "lot" de mise à jour de séries chornologiques.
    /// </summary>
    /// <returns>Retourne <see langword="true"/> si l'une des couches nécessite un reset du cache.</returns>
    private bool ProcessTrackerChanges()
    {
        // Committed in finally, so a batch is committed even when handling it throws.
        TimeSeriesTrackerChangeSet changeSet = timeSeriesTrackerManager.GetChanges(timeSeriesTrackerId);
        bool res = false;

        try
        {
            if (changeSet.Changes.Count > 0)
            {
                foreach (TimeSeriesTrackerChange change in changeSet.Changes)
                {
                    DateTime time = change.EndTime;

                    foreach (LayerItem layerItem in layers.Where(l => l.Layer.SpatialTimeSeries == change.TimeSeries).ToList())
                    {
                        // Proactive layers drop and recompute the entry for the change end time
                        // right away.
                        if (layerItem.Layer.CacheStrategy == SpatialWmsRasterLayerCache.ProActiveCache)
                        {
                            RemoveCacheEntry(layerItem, time);
                            _ = LoadRasterData(layerItem, time);
                        }

                        // The last sample time only moves forward.
                        if (layerItem.TimeOfTheLastDataSample < time)
                        {
                            layerItem.TimeOfTheLastDataSample = time;
                        }
                    }
                }

                // Any non-empty batch triggers a cache clear.
                res = true;
            }
        }
        finally
        {
            timeSeriesTrackerManager.CommitChangeSet(changeSet);
        }

        return res;
    }

    /// <summary>
    /// Retourne les données raster de la couche spécifiée à la date indiquée. 
    /// </summary>
    /// <param name="layerItem">Couche de référence.</param>
    /// <param name="time">Date de calcul des données.</param>
    /// <returns>Données raster.</returns>
    private RasterImageResult LoadRasterData(LayerItem layerItem, DateTime time)
    {
        if (layerItem.CacheStrategy == SpatialWmsRasterLayerCache.NoCache)
        {
            return CompututeRasterData(layerItem, time);
        }
        else
        {
            // One file per layer and time to the second, "<layer id>_yyyyMMdd-HHmmss.xml", so
            // times within the same second share a file.
            string fileName = Path.Combine(cacheDirectory, layerItem.GetCacheFileName(time));

            lock (cacheAccessSync)
            {
                // Check and add happen under the cache lock, so only one background computation
                // starts per layer and time.
                if (!File.Exists(fileName) && !layerItem.ContainsComputeLock(time))
                {
                    layerItem.AddComputeLock(time);
                    _ = Task.Factory.StartNew(() => ComputeRasterDataInBackground(layerItem, time));
                }
            }

            // Waiting outside the cache lock leaves other layers and times, and cache deletions,
            // free while the computation runs.
            layerItem.WaitForComputeLock(time);

            lock (cacheAccessSync)
            {
                return RasterImageResult.LoadFromFile(fileName);
            }
        }
    }

    /// <summary>
    /// Calcule les données raster de la couche spécifiée en arrière plan pour génération du cache.
    /// </summary>
    /// <param name="layerItem">Couche de référence.</param>
    /// <param name="time">Date de calcul des données.</param>
    private void ComputeRasterDataInBackground(LayerItem layerItem, DateTime time)
    {
        try
        {
            RasterImageResult rasterData = CompututeRasterData(layerItem, time);

            // Each image is saved as PNG in the images folder and its file name is stored in the
            // sample before the XML is written, so the XML points to the images by name.
            foreach (RasterImageSample sample in rasterData.Data)
            {
                string imageFileName = layerItem.GetCacheImageFileName(sample);
                string imageFullpath = Path.Combine(cacheImagesDirectory, imageFileName);

                if (sample.Image is not null)
                {
                    PathHelper.DeleteFileIfExists(imageFullpath);
                    sample.Image.Save(imageFullpath, System.Drawing.Imaging.ImageFormat.Png);
                }

                sample.ImageFileName = imageFileName;
            }

            rasterData.Save(Path.Combine(cacheDirectory, layerItem.GetCacheFileName(time)));
        }
        finally
        {
            // Removed in finally, so callers waiting in WaitForComputeLock are released after a
            // failure too.
            layerItem.RemoveComputeLock(time);
        }
    }

    /// <summary>
    /// Retourne les données raster de la couche spécifiée à la date indiquée. 
    /// </summary>
    /// <param name="layerItem">Couche de référence.</param>
    /// <param name="time">Date de calcul des données.</param>
    /// <returns>Données raster.</returns>
    private RasterImageResult CompututeRasterData(LayerItem layerItem, DateTime time)
    {
        SpatialWmsRasterLayer layer = layerItem.Layer;
        SpatialTimeSeries timeSeries = layer.SpatialTimeSeries;

        // Window from time minus the hindcast horizon to time plus the forecast horizon, with time
        // as the forecast time.
        ClientDataSampleQuery clientQuery = new()
        {
            StartTime = time - layer.HindcastHorizon,
            EndTime = time + layer.ForecastHorizon,
            ForecastTime = time,
            DataSamplesType = layer.DataSamplesType,
            Aggregation = layer.AggregationFunction,
            AggregationPeriod = layer.AggregationPeriod,
            DataScale = layer.DataScale,
            DataOffset = layer.DataOffset
        };

        DataSample<SpatialField>[] samples = ClientDataLoader.GetDataSamples(clientQuery, timeSeries);

        List<DataSample<SpatialField>> singleValueSamples = [];

        foreach (DataSample<SpatialField> sample in samples)
        {
            // Missing samples are passed through unchanged.
            if (sample.IsMissing)
            {
                singleValueSamples.Add(sample);
                continue;
            }

            // Layer levels count from 1: level 1 reads index 0.
            SpatialField value = sample.Value.ExtractLayer(layerItem.Layer.LayerLevel - 1);

            DataSampleBuilder<SpatialField> dataSampleBuilder = new DataSampleBuilder<SpatialField>(sample)
                .WithValue(value);

            singleValueSamples.Add(dataSampleBuilder.Build());
        }

        NumericalExtrema extrema = NumericalExtrema.Create(layer.Minimum, layer.Maximum).ScaleToDisplayUnit(timeSeries.Quantity);
        ColorScale colorScale = entityStore.Entities.GetColorScaleOrRainbow(layer.ColorScale.ColorIdentifier);
        ColorizerInterpoler colorizer = ColorizerInterpoler.Create(layer.DiscreteScale, layer.IsLogarithmic, layer.ReverseScale, colorScale).WithExtrema(extrema);

        // A maximum bitmap resolution of zero or less falls back to 1000.
        return new RasterSpatialDoubleImageProcessor(timeSeries, colorizer)
        {
            HideLowerValues = layer.HideLowerValues,
            HideUpperValues = layer.HideUpperValues,
            MaximumBitmapResolution = layer.MaximumBitmapResolution > 0 ? layer.MaximumBitmapResolution : 1000,
            UseMaximumCompression = layer.UseMaximumCompression
        }
           .WithQuantity(timeSeries.Quantity)
           .WithLowerThreshold(layer.LowerValueThreshold)
           .WithUpperThreshold(layer.UpperValueThreshold)
           .ProcessDataSamples(singleValueSamples, 255);
    }

    /// <summary>
    /// Supprime l'entrée du cache correspondant à une couche et une date spécifiées.
    /// </summary>
    /// <param name="layerItem">Couche à supprimer.</param>
    /// <param name="time">Heure de la couche à supprimer.</param>
    private void RemoveCacheEntry(LayerItem layerItem, DateTime time)
    {
        lock (cacheAccessSync)
        {

            PathHelper.DeleteFileIfExists(Path.Combine(cacheDirectory, layerItem.GetCacheFileName(time)));
        }
    }

    /// <summary>
    /// Vérificiation des éléments du cache.
    /// </summary>
    private void ClearCache()
    {
        lock (cacheAccessSync)
        {
            DateTime now = DateTime.UtcNow;
            DirectoryInfo directory = new(cacheDirectory);
            DirectoryInfo imagesDirectory = new(cacheImagesDirectory);

            foreach (LayerItem layerItem in this.layers)
            {
                // Per layer, files older than its cache duration by creation time are deleted,
                // e.g. a 6 h duration removes files created more than 6 h ago.
                DateTime deletionTime = now - layerItem.Layer.CacheDuration;

                foreach (FileInfo file in directory.EnumerateFiles(StringHelper.FormatInvariantCulture("{0}_*.xml", layerItem.LayerId)).Where(f => f.CreationTimeUtc < deletionTime))
                {
                    File.Delete(file.FullName);
                }

                foreach (FileInfo file in imagesDirectory.EnumerateFiles(StringHelper.FormatInvariantCulture("{0}_*.png", layerItem.LayerId)).Where(f => f.CreationTimeUtc < deletionTime))
                {
                    File.Delete(file.FullName);
                }
            }

            // Then any file older than the longest duration goes, which also covers layers no
            // longer configured; e.g. with durations of 1 h and 6 h, a file of a removed layer
            // lives up to 6 h.
            double longestTime = layers.Select(l => l.Layer.CacheDuration.TotalSeconds).Max();
            DateTime maximumTime = now.AddSeconds(-longestTime);

            foreach (FileInfo file in directory.EnumerateFiles("*.xml").Where(f => f.CreationTimeUtc < maximumTime))
            {
                File.Delete(file.FullName);
            }

            foreach (FileInfo file in imagesDirectory.EnumerateFiles("*.png").Where(f => f.CreationTimeUtc < maximumTime))
            {
                File.Delete(file.FullName);
            }
        }
    }

    /// <summary>
    /// Structure interne pour le suivi d'une couche dans le cache.
    /// </summary>
    /// <param name="layer">Couche de référence.</param>
    private class LayerItem(SpatialWmsRasterLayer layer)
    {
        private readonly object sync = new();
        /// <summary>
        /// Times being computed; the check-and-add in LoadRasterData keeps at most one entry per
        /// time.
        /// </summary>
        private readonly List<DateTime> computeLocks = [];

        public Guid LayerId => Layer.Id;

        /// <summary>
        /// Stratégie de gestion du cache pour la couche considrérée.
        /// </summary>
        public SpatialWmsRasterLayerCache CacheStrategy => Layer.CacheStrategy;

        /// <summary>
        /// Objet Layer associé.
        /// </summary>
        public SpatialWmsRasterLayer Layer { get; private set; } = layer;

        /// <summary>
        /// Heure de la dernière donnée calculée (en mode cache proactif).
        /// </summary>
        public DateTime TimeOfTheLastDataSample { get; set; } = layer.SpatialTimeSeries.LastDataSampleTime is not null && layer.SpatialTimeSeries.LastDataSampleTime < DateTimeHelper.UtcNowInSeconds
                    ? layer.SpatialTimeSeries.LastDataSampleTime.Value : DateTimeHelper.UtcNowInSeconds;

        /// <summary>
        /// Retourne le nom de fichier du cache par rapport à un temps spécifié.
        /// </summary>
        /// <param name="time">Heure de référence.</param>
        /// <returns>Nom du fichier.</returns>
        public string GetCacheFileName(DateTime time)
        {
            return StringHelper.FormatInvariantCulture("{0}_{1:yyyyMMdd-HHmmss}.xml", LayerId, time);
        }

        /// <summary>
        /// Retourne le nom de fichier du cache de l'image par rapport à une donnée raster spécifiée.
        /// </summary>
        /// <param name="sample">Donnée raster de référence.</param>
        /// <returns>Nom du fichier.</returns>
        public string GetCacheImageFileName(RasterImageSample sample)
        {
            // One image per sample: forecast time, offset and arrival time to the second keep
            // names apart; the layer id prefix is what ClearCache matches.
            return StringHelper.FormatInvariantCulture("{0}_{1:yyyyMMddHHmmss}-{2}-{3:yyyyMMddHHmmss}.png", LayerId, sample.ForecastTime, sample.Offset, sample.ArrivalTime);
        }

        /// <summary>
        /// Ajoute un verrou de calcul pour la date spécifiée.
        /// </summary>
        /// <param name="time">Date à verrouiller.</param>
        public void AddComputeLock(DateTime time)
        {
            lock (sync)
            {
                this.computeLocks.Add(time);
            }
        }

        /// <summary>
        /// Supprime le verrou de calcul pour la date spécifiée.
        /// </summary>
        /// <param name="time">Date à déverrouiller.</param>
        public void RemoveComputeLock(DateTime time)
        {
            lock (sync)
            {
                this.computeLocks.Remove(time);
            }
        }

        /// <summary>
        /// Attends tant que la date spécifiée est verrouillée pour le calcul.
        /// </summary>
        /// <param name="time">Date à tester.</param>
        public void WaitForComputeLock(DateTime time)
        {
            // Polls every 50 ms with no timeout; returns at once when no computation holds the
            // time.
            while (true)
            {
                lock (sync)
                {
                    if (!this.computeLocks.Contains(time))
                    {
                        break;
                    }
                }

                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Teste la présence d'un verrou de calcul pour une date spécifiée.
        /// </summary>
        /// <param name="time">Date à tester.</param>
        /// <returns>Retourne <see langword="true"/> si la date est bloquée, <see langword="false"/> sinon.</returns>
        public bool ContainsComputeLock(DateTime time)
        {
            lock (sync)
            {
                return this.computeLocks.Contains(time);
            }
        }
    }
}
