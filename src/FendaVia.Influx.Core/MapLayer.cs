/*
 * Defines map layer entities for configuration. SpatialWmsRasterLayer links a color scale and a
 * spatial time series through private references and holds caching, scaling and aggregation
 * settings; its validation needs both references and a Maximum above Minimum. TileBaseLayer keeps
 * free-form key/value parameters, seeds a url entry when constructed, and warns when that url is
 * absolute. The tile layer subclasses add no members.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx;

/// <summary>
/// Raster layer fed by a spatial time series. Every setting below is serialized and persisted, and
/// ColorScale and SpatialTimeSeries are reached through reference wrappers rather than stored
/// directly.
/// </summary>
[DataContract(Namespace = Constants.SchemaNamespace)]
[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.SpatialWmsRasterLayer))]
public class SpatialWmsRasterLayer : MapLayer
{
    /// <summary>
    /// Sets defaults so that a new layer passes the Maximum &gt; Minimum check (0 and 1) and keeps
    /// MaximumBitmapResolution inside its declared range (1000 within 100 to 5000). It also starts
    /// with NoCache, observed samples and no aggregation function.
    /// </summary>
    public SpatialWmsRasterLayer()
    {
        // Both references are created here so that the ColorScale and SpatialTimeSeries accessors
        // can reach Instance in a newly constructed instance; OnValidate then passes both to
        // CheckEntityReferenceIsNotNull.
        ColorScaleReference = new EntityReference<ColorScale>();
        SpatialTimeSeriesReference = new EntityReference<SpatialTimeSeries>();
        CacheStrategy = SpatialWmsRasterLayerCache.NoCache;
        // CacheDuration gets a value of one day even though the strategy starts as NoCache, so it
        // already holds one day if a caching strategy is chosen later.
        CacheDuration = TimeSpan.FromDays(1);
        HindcastHorizon = TimeSpan.FromHours(1.0);
        DataScale = 1.0;
        DataOffset = 0.0;
        DataSamplesType = DataSamplesTypes.Observed;
        AggregationFunction = AggregationFunction.None;
        AggregationPeriod = TimeSpan.FromHours(1.0);
        MaximumBitmapResolution = 1000;
        Minimum = 0.0;
        Maximum = 1.0;
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.CacheStrategy))]
    public SpatialWmsRasterLayerCache CacheStrategy { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(false)]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.CacheDuration))]
    public TimeSpan CacheDuration { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(true)]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.HindcastHorizon))]
    public TimeSpan HindcastHorizon { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.UseMaximumCompression))]
    public bool UseMaximumCompression { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(true)]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.ForecastHorizon))]
    public TimeSpan ForecastHorizon { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.DiscreteScale))]
    public bool DiscreteScale { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.ReverseScale))]
    public bool ReverseScale { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Minimum))]
    public double Minimum { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Maximum))]
    public double Maximum { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.IsLogarithmic))]
    public bool IsLogarithmic { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.HideLowerValues))]
    public bool HideLowerValues { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.HideUpperValues))]
    public bool HideUpperValues { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.LowerValueThreshold))]
    public double LowerValueThreshold { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.UpperValueThreshold))]
    public double UpperValueThreshold { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [Range(1, 1000)]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.LayerLevel))]
    public int LayerLevel { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [Range(100, 5000)]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.MaximumBitmapResolution))]
    public int MaximumBitmapResolution { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.DataScale))]
    public double DataScale { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.DataOffset))]
    public double DataOffset { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.DataSamplesType))]
    public DataSamplesTypes DataSamplesType { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.AggregationFunction))]
    public AggregationFunction AggregationFunction { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [PositiveValue(false)]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.AggregationPeriod))]
    public TimeSpan AggregationPeriod { get; set; }

    /// <summary>
    /// Serialized under the name ColorScale, matching the public property, while the wrapper stays
    /// private; SpatialTimeSeriesReference below works the same way under the name
    /// SpatialTimeSeries.
    /// </summary>
    [DataMember(Name = nameof(ColorScale))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.ColorScaleReference))]
    private EntityReference<ColorScale> ColorScaleReference { get; set; }

    [DataMember(Name = nameof(SpatialTimeSeries))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.SpatialTimeSeriesReference))]
    private EntityReference<SpatialTimeSeries> SpatialTimeSeriesReference { get; set; }

    public ColorScale ColorScale
    {
        get => ColorScaleReference.Instance;
        set => ColorScaleReference.Instance = value;
    }

    public SpatialTimeSeries SpatialTimeSeries
    {
        get => SpatialTimeSeriesReference.Instance;
        set => SpatialTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// Runs base validation first, then checks both references, then adds an Error when the range
    /// is empty or inverted. Because the comparison uses &lt;=, Minimum 0 with Maximum 1 passes,
    /// while Minimum 5 with Maximum 5 or Maximum 3 fails.
    /// </summary>
    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);
        context.CheckEntityReferenceIsNotNull(this, ColorScaleReference, SpatialTimeSeriesReference);
        if (Maximum <= Minimum)
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error,
                SystemResourcesUI.MaximumMustBeGreaterThanMinimum));
        }
    }
}

/// <summary>
/// Base for tile-based layers whose service settings live in a free-form list of key/value
/// parameters rather than typed properties.
/// </summary>
[DataContract(Namespace = Constants.SchemaNamespace)]
[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.TileBaseLayer))]
public class TileBaseLayer : MapLayer
{
    /// <summary>
    /// Seeds one parameter keyed url with a placeholder value. Every subclass gets it as well,
    /// because their empty constructors run this one first.
    /// </summary>
    public TileBaseLayer()
    {
        Parameters = new Collection<TileBaseLayerParameter>();
        Parameters.Add(new TileBaseLayerParameter
        {
            Key = "url",
            Value = "http://localhost/url of the web service",
        });
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Parameters))]
    public Collection<TileBaseLayerParameter> Parameters { get; set; }

    /// <summary>
    /// Takes an error collection rather than the validation context used by SpatialWmsRasterLayer;
    /// the only entry it adds itself is a Warning about the url parameter.
    /// </summary>
    protected override void OnValidate(ICollection<ObjectValidationError> errors)
    {
        base.OnValidate(errors);

        // Matches the key without regard to case, so url, URL and Url all match; when several
        // parameters share the key, only the first is checked. A null Parameters collection makes
        // FirstOrDefault throw ArgumentNullException.
        var urlParameter =
            Parameters.FirstOrDefault(p => string.Equals(p.Key, "url", StringComparison.InvariantCultureIgnoreCase));

        // A missing url parameter or a null value skips the check, so neither case produces a
        // warning.
        if (urlParameter != null && urlParameter.Value != null)
        {
            // RelativeOrAbsolute accepts both forms; a string the Uri constructor rejects throws
            // UriFormatException here instead of adding an error entry.
            var uri = new Uri(urlParameter.Value, UriKind.RelativeOrAbsolute);
            // A value with a scheme, such as one starting with http, is absolute and adds the
            // AbsoluteUriNotRecommanded warning; a bare path such as tiles/base is relative and
            // passes without one.
            if (uri.IsAbsoluteUri)
            {
                errors.Add(new ObjectValidationError(ObjectValidationErrorType.Warning,
                    SystemResources.AbsoluteUriNotRecommanded));
            }
        }
    }
}

/// <summary>
/// Plain key/value pair held in TileBaseLayer.Parameters. Keys are free text, and TileBaseLayer
/// validation reads only the url key, matched without regard to case.
/// </summary>
[DataContract(Namespace = Constants.SchemaNamespace)]
[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.TileBaseLayerParameter))]
public class TileBaseLayerParameter
{
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Key))]
    public string Key { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Value))]
    public string Value { get; set; }
}


/// <summary>
/// Adds no members, but its empty constructor still runs TileBaseLayer's, so a new instance starts
/// with the url parameter and gets the same absolute-url warning. VectorTileLayer, WmsLayer,
/// WmtsLayer and XYZLayer below follow the same pattern.
/// </summary>
[DataContract(Namespace = Constants.SchemaNamespace)]
[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.TileImageLayer))]
public class TileImageLayer : TileBaseLayer
{
    public TileImageLayer()
    {
    }
}

[DataContract(Namespace = Constants.SchemaNamespace)]
[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.VectorTileLayer))]
public class VectorTileLayer : TileBaseLayer
{
    public VectorTileLayer()
    {
    }
}

[DataContract(Namespace = Constants.SchemaNamespace)]
[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.WmsLayer))]
public class WmsLayer : TileBaseLayer
{
    public WmsLayer()
    {
    }
}

[DataContract(Namespace = Constants.SchemaNamespace)]
[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.WmtsLayer))]
public class WmtsLayer : TileBaseLayer
{
    public WmtsLayer()
    {
    }
}

/// <summary>
/// Like its siblings, it differs from TileBaseLayer only in its type and display name.
/// </summary>
[DataContract(Namespace = Constants.SchemaNamespace)]
[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.XYZLayer))]
public class XYZLayer : TileBaseLayer
{
    public XYZLayer()
    {
    }
}
