/*
 * Publishes the samples of a set of spatial time series into one NetCDF file through
 * INetCDFService. Publish first makes CheckBeforePublish confirm that a rectangular grid is set
 * and that every series uses it. It then builds a file name from the name template and the current
 * time and creates a writer under a temporary directory. For each series that has samples, it
 * writes them and adds descriptive attributes. OnValidate and OnValidateVersionContext report the
 * same conditions as warnings or errors instead of exceptions, the latter by resolving the grid
 * and series ids within a version's entity set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.DataScience;
using FendaVia.Influx.Spatial;

namespace FendaVia.Influx;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.PublicationSpatialTimeSeriesToNetCDF))]
public class PublicationSpatialTimeSeriesToNetCDF : PublicationBase
{

    /// <summary>
    /// The same format serves CreationDate and MaxForecastTime and is itself written as
    /// FormatTimeOfForecast, so readers of the file can parse both dates with it.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

    private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

    #region con/destructor

    public PublicationSpatialTimeSeriesToNetCDF()
    {
        // Both are initialised here, so Publish and validation can count and enumerate them and
        // read the reference's Id without null checks on a newly built instance.
        TimeSeries = [];
        SpatialGridReference = new EntityReference<SpatialGrid>();
    }

    #endregion con/destructor

    #region properties

    /// <summary>
    /// Get the spatial-time series list.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.TimeSeries))]
    public Collection<PublicationSpatialTimeSeriesOutput> TimeSeries { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.DimensionPattern))]
    public DimensionPattern DimensionPattern { get; set; } // Format des dimensions. 

    /// <summary>
    /// Used for global attribute
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.SourceName))]
    public string Source { get; set; }

    /// <summary>
    /// Gets the grid.
    /// </summary>
    public SpatialGrid SpatialGrid
    {
        // The grid is read and written through the reference; only the reference is a data member,
        // so it is what gets persisted.
        get => SpatialGridReference.Instance;
        set => SpatialGridReference.Instance = value;
    }

    [DataMember(Name = "SpatialGrid")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.SpatialGrid))]
    private EntityReference<SpatialGrid> SpatialGridReference { get; set; }

    #endregion properties

    #region Publish

    protected override void Publish(IPublicationExecutionContext context, XElement element)
    {
        CheckBeforePublish();

        // The template is formatted with the execution's current time in the UI culture, then
        // reduced to characters valid in a file name.
        var fileName = PathHelper.GetValidStringForFileName(StringHelper.FormatCurrentUICulture(PublicationNameTemplate, context.CurrentTime));

        // The folder name joins the publication Id and the formatted name, so it differs per
        // publication and per formatted time.
        var temporaryDirectory = Path.Combine(InfluxEnvironment.TempDirectory, string.Format(CultureInfo.InvariantCulture, "{0}_{1}", Id, fileName));
        var netCdfService = context.ServiceProvider.GetService<INetCDFService>();

        var path = Path.Combine(temporaryDirectory, fileName + @".nc");
        var netCdfWriter = netCdfService.CreateWriter(path, DimensionPattern);

        // The total used for progress; progress is reported before each series, so the last report
        // is Count-1 of Count.
        var currentIndex = TimeSeries.Count;
        var i = 0;
        foreach (var serie in TimeSeries)
        {
            context.Progress.ReportProgress(i++, currentIndex);
            context.CancellationToken.ThrowIfCancellationRequested();
            var dataSamples = serie.GetDataSamples(context);
            // A series with no samples in its window is skipped entirely: no data and no
            // attributes are written for it.
            if (dataSamples.Length == 0) continue;

            // The cast relies on CheckBeforePublish, which has already cast every series to
            // SpatialTimeSeries.
            var timeSeries = (SpatialTimeSeries)serie.TimeSeries;
            netCdfWriter.WriteSpatialDataSamples(timeSeries, dataSamples);

            // The latest forecast start time among the samples; the list is non-empty here, so Max
            // cannot throw.
            var maxForecastStartTime = dataSamples.Max(s => s.GetForecastStartTime());

            // CreationDate uses the local clock at publication time, not the execution's
            // CurrentTime.
            netCdfWriter.AddAttributes(timeSeries,
            new NetCDFWriterAttribute("Name", timeSeries.Name),
                new NetCDFWriterAttribute("Owner", Source),
                new NetCDFWriterAttribute("CreationDate", DateTime.Now.ToString(DateFormat)),
                new NetCDFWriterAttribute("DimensionPattern", DimensionPattern.ToString()),
                new NetCDFWriterAttribute("FormatTimeOfForecast", DateFormat),
                new NetCDFWriterAttribute("MaxForecastTime", maxForecastStartTime.ToString(DateFormat)));
        }
    }

    #endregion Publish

    #region Validation

    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);
        // Checks that the grid reference is set.
        context.CheckEntityReferenceIsNotNull(this, SpatialGridReference);
        // si le projet ne contient pas de time series on ajoute un avertissement
        if (TimeSeries.Count == 0)
        {
            // An empty series list is only a warning, so validation still passes.
            context.AddWarning(SystemResourcesUI.ErrorEmptyTimeSeriesOutput);
        }
    }

    protected override void OnValidateVersionContext(ReadOnlyCollection<IEntityBase> entities, ICollection<ObjectValidationError> errors)
    {
        base.OnValidateVersionContext(entities, errors);

        // With no grid reference there is nothing to resolve, so the per-series checks below are
        // skipped as well.
        if (SpatialGridReference == null)
            return;

        // SingleOrDefault throws if two entities in the set share this Id.
        var spatialGrid = entities.SingleOrDefault(e => e.Id == SpatialGridReference.Id);

        if (spatialGrid == null)
        {
            errors.Add(new ObjectValidationError(ObjectValidationErrorType.Error, SystemResourcesUI.ErrorNoSpatialGrid));
        }
        else if (spatialGrid is not RectangularSpatialGrid)
        {
            errors.Add(new ObjectValidationError(ObjectValidationErrorType.Error, SystemResourcesUI.ErrorSpatialGridNotRectangular));
        }
        // vérifiera aussi que le spatial time series référence spatial grid

        foreach (var serie in TimeSeries)
        {
            // The explicit cast throws InvalidCastException if the entity with this Id exists but
            // is not a SpatialTimeSeries.
            var spatialTimeSeries = (SpatialTimeSeries)entities.SingleOrDefault(e => e.Id == serie.TimeSeriesReference.Id);

            if (spatialTimeSeries == null)
            {
                errors.Add(new ObjectValidationError(ObjectValidationErrorType.Error,
                    StringHelper.FormatCurrentUICulture(SystemResourcesUI.ErrorTimeSeriesNotDefined, serie.Name)));
            }
            else if (spatialTimeSeries.SpatialGrid != spatialGrid)
            {
                // Each series' grid is compared with the grid entity resolved from this same set;
                // when that lookup found nothing, any series that has a grid is reported.
                errors.Add(new ObjectValidationError(ObjectValidationErrorType.Error,
                    StringHelper.FormatCurrentUICulture(SystemResourcesUI.ErrorWrongTimeSeriesSpatialGrid, spatialTimeSeries.Name)));
            }
        }
    }

    #endregion Validation

    #region Private methods

    /// <summary>
    /// Do some checks before we proceed with the publication.
    /// </summary>
    private void CheckBeforePublish()
    {
        if (SpatialGrid == null)
        {
            // Each failure is traced through the class's TraceSource before being thrown, so it is
            // logged even if the caller catches it.
            var exception = new ArgumentNullException(nameof(SpatialGrid));
            TraceSource.TraceException(exception);
            throw exception;
        }

        if (SpatialGrid is not RectangularSpatialGrid)
        {
            var exception = new ArgumentException(SystemResourcesUI.ErrorMessageSpatialGrid);
            TraceSource.TraceException(exception);
            throw exception;
        }

        foreach (var serie in TimeSeries)
        {
            // The cast throws if a configured series is not spatial; a null reference passes
            // through to the check below.
            var spatialTimeSeries = (SpatialTimeSeries)serie.TimeSeries;

            if (spatialTimeSeries == null)
            {
                var exception = new ArgumentNullException(StringHelper.FormatCurrentUICulture(SystemResourcesUI.ErrorTimeSeriesNotDefined, serie.Name));
                TraceSource.TraceException(exception);
                throw exception;
            }

            // Each series must use the publication's grid, otherwise its samples would not match
            // the grid the file describes.
            if (spatialTimeSeries.SpatialGrid != SpatialGrid)
            {
                var exception = new ArgumentException(StringHelper.FormatCurrentUICulture(SystemResourcesUI.ErrorTimeSeriesSpatialGrid, spatialTimeSeries.Name));
                TraceSource.TraceException(exception);
                throw exception;
            }
        }
    }

    #endregion Private methods
}
