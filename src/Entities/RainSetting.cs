using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Configuration.App;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities;

/// <summary>
/// The rain configuration
/// </summary>
[DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RainSetting))]
public class RainSetting : InfluxAttachedProperty<RainArea>, IContextualValidatableObject, IConfigurationVersionValidatableObject
{
    #region Constants and fields

    /// <summary>
    /// The rain setting as attached property key
    /// </summary>
    public const string RainSettingIdentifier = "RainSetting";

    /// <summary>
    /// Raw rain setting tag
    /// </summary>
    public const string RawRainTag = "Raw Rain";

    /// <summary>
    /// Wet weather tag
    /// </summary>
    public const string WeatherTag = "WetWeather";

    #endregion

    #region Constructors

    /// <summary>
    /// Empty constructor.
    /// </summary>
    public RainSetting()
    {
        // A new instance starts disabled, with no gauge override and a six-hour settle time. The
        // references and the gauge collection are created here so the wrapping properties can be
        // read at once.
        Enable = false;
        OverrideRainGauges = false;
        ClassificationReference = new EntityReference<RainClassification>();
        RainfallModelReference = new EntityReference<InfluxRainfallModel>();
        PluviometersCollection = new EntityCollection<RainGauge>();
        SettleTime = TimeSpan.FromHours(6);
    }

    #endregion
        
    #region Properties

    /// <summary>
    /// Enable the wet weather model
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Enable))]
    public bool Enable { get; set; }

    /// <summary>
    /// Configuration parameter that indicates whether to save intermediate results of Raw Rain computations
    /// </summary>
    /// <value>This configuration parameter is true if intermediate results has to be stored, false otherwise</value>
    [LocalizableDisplayName(typeof(EntitiesResources), "SaveIntermediateResults")]
    [DataMember]
    [ConfigurationPersistable]
    public bool SaveIntermediateResults { get; set; }

    /// <summary>
    /// The override to rain gauges
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.OverrideRainGauges))]
    public bool OverrideRainGauges { get; set; }

    /// <summary>
    /// The settle time is the time required to fill the dry time wet weather discharge
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.SettleTime))]
    public TimeSpan SettleTime { get; set; }
        
    /// <summary>
    /// Determine if the result have to be exported to a file
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ExportResultsToFile))]
    public bool ExportResultsToFile { get; set; }

    /// <summary>
    /// List of <see cref="RainGauge"/>
    /// </summary>
    public IList<RainGauge> Pluviometers => PluviometersCollection.Collection;

    /// <summary>
    /// Classification associated
    /// </summary>
    public RainClassification Classification
    {
        // The value lives in ClassificationReference, which is the member serialized as
        // "Classification". This property is not a data member.
        get => ClassificationReference.Instance;
        set => ClassificationReference.Instance = value;
    }

    /// <summary>
    /// Rainfall method to compute wet weather volumes
    /// </summary>
    public InfluxRainfallModel RainfallModel
    {
        get => RainfallModelReference.Instance;
        set => RainfallModelReference.Instance = value;
    }

    #endregion
        
    #region Private properties

    /// <summary>
    /// Rainfall method to compute wet weather volumes
    /// </summary>
    [DataMember(Name = "RainfallModel")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RainfallModel))]
    private EntityReference<InfluxRainfallModel> RainfallModelReference { get; set; }

        
    /// <summary>
    /// Classification associated
    /// </summary>
    [DataMember(Name = "Classification")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Classification))]
    private EntityReference<RainClassification> ClassificationReference { get; set; }

    /// <summary>
    /// List of <see cref="RainGauge"/>
    /// </summary>
    [DataMember(Name = "Pluviometers")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RainGauges))]
    private EntityCollection<RainGauge> PluviometersCollection { get; set; }

    #endregion
        
    #region

    /// <inheritdoc />
    public void Validate(IObjectValidationContext context)
    {
        // Only Info: an override with an empty list is accepted. InitializeConfiguration then
        // takes gauges from ancestors or from all known gauges.
        if (OverrideRainGauges && PluviometersCollection.Collection.Count == 0)
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Info, EntitiesResources.NoPluviometerDefined));
        }
    }

    /// <inheritdoc/>
    public void Validate(IConfigurationVersionObjectValidationContext context)
    {
        // A disabled setting or one not attached to an area has nothing to check.
        if (!Enable || Entity == null)
        {
            return;
        }

        ValidateOptimizedStorageSupport(context);

        // Raw rain can be computed or fetched as raw time series
        AttachedScalarTimeSeriesMapping rawRainMapping = context.EntityStore
                                                                .GetAll<AttachedScalarTimeSeriesMapping>()
                                                                .SingleOrDefault(c => c.OwnerEntity == Entity &&
                                                                                      c.Tag == RawRainTag);
        // The warning needs a mapping whose series has a source that is not an IModelDataSource. A
        // missing mapping, series or source passes. SingleOrDefault throws if the entity has more
        // than one raw rain mapping.
        if (rawRainMapping?.TimeSeries?.Source != null && rawRainMapping.TimeSeries.Source is not IModelDataSource)
        {
            // The validation is done only if a source is defined because the interface is optional and
            // the check is not done in this validation
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Warning, EntitiesResources.RawRainSourceNotAModelSource));
        }
    }

    /// <summary>
    /// Indicates whether the provided rainfall model is the configuration applied on
    /// the entity
    /// </summary>
    /// <param name="rainfallModel">The rainfall model to compare with</param>
    /// <returns>True when the setting is enabled and uses the given rainfall model</returns>
    public bool IsLinkedWithRainfallModel(InfluxRainfallModel rainfallModel)
    {
        // A disabled setting is never linked, even when it references the same model.
        return Enable && RainfallModel == rainfallModel;
    }

    /// <summary>
    /// Initialize the configuration
    /// </summary>
    /// <param name="allRainGauges">All known rain gauges</param>
    public void InitializeConfiguration(IEnumerable<RainGauge> allRainGauges)
    {
        if (!Enable)
        {
            return;
        }

        // Walks from this area up through RainArea parents. Own values come first, then the
        // nearest ancestor's. The walk stops once a model and a classification are found and at
        // least one gauge is collected, or when a parent is not a RainArea. While the model or
        // classification is still missing, gauges keep accumulating from further levels.
        RainArea currentRainArea = Entity;
        bool rainfallMethodFetched = RainfallModel != null;
        bool rainClassificationFetched = Classification != null;
        List<RainGauge> pluviometers = new();
        while (currentRainArea != null && (!rainfallMethodFetched || !rainClassificationFetched ||
                                           pluviometers.Count == 0))
        {
            RainSetting rainSetting = currentRainArea.GetAttachedProperty<RainSetting>();
            // Moving up before using the setting ends the loop on the first parent that is not a
            // RainArea.
            currentRainArea = currentRainArea.Parent as RainArea;

            if (!rainfallMethodFetched && rainSetting.RainfallModel != null)
            {
                RainfallModel = rainSetting.RainfallModel;
                rainfallMethodFetched = true;
            }

            if (!rainClassificationFetched && rainSetting.Classification != null)
            {
                Classification = rainSetting.Classification;
                rainClassificationFetched = true;
            }

            // A level contributes gauges only if it overrides and lists at least one.
            if (rainSetting.OverrideRainGauges && rainSetting.Pluviometers.Count > 0)
            {
                pluviometers.AddRange(rainSetting.Pluviometers);
            }
        }

        // If no level supplies gauges, every known gauge becomes a candidate.
        if (pluviometers.Count == 0)
        {
            pluviometers.AddRange(allRainGauges);
        }

        // Sort rain gauges according to distance to entity centroid.
        pluviometers = OrderRainGauges(pluviometers);

        if (pluviometers.Count > 0)
        {
            // An overriding setting that already has gauges keeps its list unchanged. Otherwise
            // missing gauges are appended in distance order behind the existing ones. Except adds
            // each gauge once, so repeated calls do not duplicate.
            if (Pluviometers.Count == 0 || !OverrideRainGauges)
            {
                // Affect all rain gauges which are not defined
                Pluviometers.AddRange(pluviometers.Except(Pluviometers));
            }
        }
    }

    /// <summary>
    /// Gets the scalar time series attached to the area according to the
    /// rainfall model
    /// </summary>
    /// <param name="area">The rain area owning the time series</param>
    /// <param name="name">name of the time series to fetch</param>
    /// <returns>The attached scalar time series</returns>
    public ScalarTimeSeries GetAttachedScalarTimeSeries(RainArea area, string name)
    {
        // Produces "{area id}_{model id}_{name}", the same tag HandleModelInputAttachedTimeSeries
        // builds. For example, area 12, model 3 and "Runoff" give "12_3_Runoff". This throws when
        // RainfallModel is null.
        string timeSeriesName = StringHelper.FormatInvariantCulture("{0}_{1}_{2}", area.Id, RainfallModel.Id, name);

        // Fetch the time series
        return area.GetAttachedScalarTimeSeries(timeSeriesName);
    }

    #endregion

    #region Protected methods

    /// <inheritdoc />
    protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
    {
        base.OnSaveInfluxEntity(context);

        // Nothing is created or propagated for an unattached or disabled setting.
        if (Entity == null)
        {
            return;
        }

        if (!Enable)
        {
            return;
        }

        // Get the rainfall
        InfluxRainfallModel rainfallModel = null;
        // An explicit model id wins. Otherwise the nearest ancestor with a model id supplies it.
        // With no model, the method stops before propagating anything.
        if (RainfallModelReference.Id != null)
        {
            rainfallModel = context.Repository.Get<InfluxRainfallModel>(RainfallModelReference.Id.Value);
        }
        else
        {
            rainfallModel = GetRainfallFromHierarchy(context);
        }

        if (rainfallModel == null)
        {
            return;
        }

        var allRainAreas = context.GetEntities<RainArea>();
        // Collects all descendants among the context's rain areas, not only direct children.
        var childrenRainAreas = GetRainAreaChildren(allRainAreas, Entity);

        List<EntityBase> modifiedEntities = new List<EntityBase>();
        modifiedEntities.AddRange(PropagateEnableToRecursiveChildren(childrenRainAreas));
        modifiedEntities.AddRange(PropagateSaveIntermediateResultsToRecursiveChildren(childrenRainAreas));
        // An area changed by both propagations appears once, and all changes go in a single
        // Update.
        modifiedEntities = modifiedEntities.Distinct().ToList();
        context.Repository.Update(modifiedEntities);

        bool isSavedAsTableTimeseries = false;
        bool isOptimizedCatchmentChild;

        if (Entity is ModellingCatchmentCollection modellingCollection)
        {
            isSavedAsTableTimeseries = modellingCollection.IsSavedAsTableTimeseries();
        }

        // Table mode applies in two cases: a collection saved as table, or a catchment under such
        // a collection when the model supports optimized storage.
        if (rainfallModel.SupportOptimizedStorage)
        {
            isOptimizedCatchmentChild = Entity is Catchment
                                        && context.GetAncestor<ModellingCatchmentCollection>(Entity) is { } modellingCollectionAncestor
                                        && modellingCollectionAncestor.IsSavedAsTableTimeseries();
        }
        else
        {
            // Optimized Storage not supported (Classic rainfall model) => Standard Scalar Time series mode

            if (isSavedAsTableTimeseries)
            {
                // No optimized storage for Table Time Series when not supported
                return;
            }

            isOptimizedCatchmentChild = false;
        }

        HandleModelInputAttachedTimeSeries(context, rainfallModel, isSavedAsTableTimeseries, isOptimizedCatchmentChild);
        HandleRawRainAndWetWeatherAttachedTimeSeries(context, isSavedAsTableTimeseries, isOptimizedCatchmentChild);

        // Each child catchment's setting runs the same save with this context, so its own Enable
        // and model lookup apply.
        foreach (Catchment catchment in context.GetChildren<Catchment>(Entity.Id))
        {
            catchment.AttachedProperty<RainSetting>().OnSaveInfluxEntity(context);
        }
    }

    /// <summary>
    /// Order rain gauges defined by distance to this entity according to it's location.
    /// </summary>
    /// <param name="rainGauges">The rain gauges.</param>
    /// <returns>The list of rain gauge ordered</returns>
    private List<RainGauge> OrderRainGauges(List<RainGauge> rainGauges)
    {
        IGeographicArea geometricArea = Entity as IGeographicArea;
        // Without a polygon the list is returned unsorted and gauges without a Location are kept.
        // With a polygon they are dropped.
        if (geometricArea?.Polygon == null)
        {
            return rainGauges;
        }

        using (ProjectedBitmap bitmap = BitmapHelper.DrawImageFromPoints(geometricArea.Polygon.ExteriorRing))
        {
            // ToList runs the query inside the using block, because the lambda reads the bitmap's
            // centroid and the bitmap is disposed afterwards.
            return rainGauges.Where(e => e.Location != null)
                             .Select(p => new { Pluviometer = p, Distance = DistanceHelper.ComputeDistance(p.Location, bitmap.Centroid) })
                             .OrderBy(e => e.Distance)
                             .Select(e => e.Pluviometer)
                             .ToList();
        }
    }

    private void ValidateOptimizedStorageSupport(IConfigurationVersionObjectValidationContext context)
    {
        // Only an explicit model id is checked, not one inherited from an ancestor. A model that
        // cannot be found raises no error, since null == false is false.
        if (Entity is ModellingCatchmentCollection modellingCollection && modellingCollection.IsSavedAsTableTimeseries())
        {
            // Double check if the rainfall model exists an the model does not support optimized storage
            if (RainfallModelReference.Id != null)
            {
                var rainfallModel = context.EntityStore.Get<InfluxRainfallModel>(RainfallModelReference.Id.Value);
                if (rainfallModel?.SupportOptimizedStorage == false)
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error,
                                                               EntitiesResources.OptimizedStorageNotSupported));
                }
            }
        }
    }

    private void HandleRawRainAndWetWeatherAttachedTimeSeries(IInfluxEntitySaveChangesContext context, bool isSavedAsTableTimeseries, bool isOptimizedCatchmentChild)
    {
        // In table mode the scalar raw rain and wet weather mappings are removed. Only the
        // collection itself gets a raw rain table; no wet weather table is created.
        if (isSavedAsTableTimeseries || isOptimizedCatchmentChild)
        {
            DeleteAttachedTimeSeries<AttachedScalarTimeSeriesMapping>(context, Entity, RawRainTag);
            DeleteAttachedTimeSeries<AttachedScalarTimeSeriesMapping>(context, Entity, WeatherTag);

            // Never save extra time series as "table" when optimized storage is supported (will be done by parent process)
            if (isOptimizedCatchmentChild == false)
            {
                context.GetOrCreateAttachedEntity<KeyValueTableTimeSeries>(Entity, RawRainTag, EntitiesResources.RawRainTimeSeries)
                       .AssignStandardQuantityIfNotConfigured(() => context.GetStandardQuantity(StandardQuantities.Precipitation))
                       .AssignSourceIfNotConfigured(() => new ModelTableDataSource());
            }
        }
        else
        {
            DeleteAttachedTimeSeries<AttachedEntityMapping<KeyValueTableTimeSeries>>(context, Entity, RawRainTag);

            // In scalar mode any raw rain table is removed and scalar series are ensured for both
            // tags.
            context.GetOrCreateAttachedSeries(Entity, RawRainTag, EntitiesResources.RawRainTimeSeries)
                   .AssignStandardQuantityIfNotConfigured(() => context.GetStandardQuantity(StandardQuantities.Precipitation))
                   .AssignSourceIfNotConfigured(() => new ModelScalarDataSource());

            var weatherTimeSeries = context.GetOrCreateAttachedSeries(Entity, WeatherTag, EntitiesResources.WetWeatherTimeSeries)
                                           .AssignSourceIfNotConfigured(() => new ModelScalarDataSource());

            // The wet weather series name is reset to the resource text and saved; the raw rain
            // name is left as found.
            if (weatherTimeSeries.Name != EntitiesResources.WetWeatherTimeSeries)
            {
                weatherTimeSeries.Name = EntitiesResources.WetWeatherTimeSeries;
                context.Repository.Update(weatherTimeSeries);
            }
        }
    }

    private void HandleModelInputAttachedTimeSeries(IInfluxEntitySaveChangesContext context, InfluxRainfallModel rainfallModel, bool isSavedAsTableTimeseries, bool isOptimizedCatchmentChild)
    {
        var attachedMappings = new List<AttachedEntityMapping>();

        // Scalar mappings are listed before table mappings, so FirstOrDefault prefers a scalar
        // mapping when both share a tag.
        attachedMappings.AddRange(context.GetAttachedScalarTimeSeriesMapping(Entity));
        attachedMappings.AddRange(context.GetAttachedKeyValueTableSeriesMapping(Entity));

        // Add the rainfall time series
        bool useTable = isSavedAsTableTimeseries || isOptimizedCatchmentChild;

        foreach (RainfallInput input in rainfallModel.GetInputs(context))
        {
            // The tag has the form "{entity id}_{model id}_{input name}", matching
            // GetAttachedScalarTimeSeries.
            var tag = StringHelper.FormatInvariantCulture("{0}_{1}_{2}", Entity.Id, rainfallModel.Id, input.Name);

            AttachedEntityMapping mapping = attachedMappings.FirstOrDefault(x => x.Tag == tag);

            // A mapping is replaced only when its kind does not match the mode. Matching mappings
            // are left untouched, so repeated saves change nothing. Mappings whose tag matches no
            // current input are not handled here.
            if (useTable && mapping is not AttachedEntityMapping<KeyValueTableTimeSeries>)
            {
                DeleteAttachedTimeSeries<AttachedScalarTimeSeriesMapping>(context, Entity, tag);

                // Never save extra time series as "table" when optimized storage is supported (will be done by parent process)
                if (isOptimizedCatchmentChild == false)
                {
                    context.GetOrCreateAttachedEntity<KeyValueTableTimeSeries>(Entity, tag, input.Name)
                           .AssignStandardQuantityIfNotConfigured(() => context.GetStandardQuantity(StandardQuantities.Precipitation))
                           .AssignSourceIfNotConfigured(() => new ModelTableDataSource());
                }

            }
            else if (!useTable && mapping is not AttachedScalarTimeSeriesMapping)
            {
                DeleteAttachedTimeSeries<AttachedEntityMapping<KeyValueTableTimeSeries>>(context, Entity, tag);

                context.GetOrCreateAttachedSeries(Entity, tag, input.Name)
                       .AssignStandardQuantityIfNotConfigured(() => context.GetStandardQuantity(StandardQuantities.Precipitation))
                       .AssignSourceIfNotConfigured(() => new ModelScalarDataSource());
            }
        }
    }

    private void DeleteAttachedTimeSeries<T>(IInfluxEntitySaveChangesContext context,
                                             InfluxEntity entity, string tag)
        where T : AttachedEntityMapping
    {
        context.DeleteAttachedEntityMapping<T>(entity, tag);
    }

    private InfluxRainfallModel GetRainfallFromHierarchy(IInfluxEntitySaveChangesContext context)
    {
        // Using the hierarchy
        for (RainArea area = context.GetAncestor<RainArea>(Entity); area != null; area = context.GetAncestor<RainArea>(area))
        {
            RainSetting setting = area.GetAttachedProperty<RainSetting>();
            if (setting.RainfallModelReference.Id != null)
            {
                return context.Repository.Get<InfluxRainfallModel>(setting.RainfallModelReference.Id.Value);
            }
        }

        return null;
    }

    private EntityBase[] PropagateSaveIntermediateResultsToRecursiveChildren(List<RainArea> childrenRainAreas)
    {
        var modifiedEntities = new List<EntityBase>();

        foreach (var rainArea in childrenRainAreas)
        {
            var setting = rainArea.GetAttachedProperty<RainSetting>();
            // Both true and false are copied down, unlike Enable.
            if ((setting != null) && (setting.SaveIntermediateResults != this.SaveIntermediateResults))
            {
                setting.SaveIntermediateResults = this.SaveIntermediateResults;
                modifiedEntities.Add(setting.Entity);
            }
        }

        return modifiedEntities.ToArray();
    }

    private EntityBase[] PropagateEnableToRecursiveChildren(List<RainArea> childrenRainAreas)
    {
        // Enable is only ever switched on. An enabled parent never disables a child.
        if (!Enable)
        {
            return [];
        }

        var modifiedEntities = new List<EntityBase>();

        foreach (var rainArea in childrenRainAreas)
        {
            var setting = rainArea.GetAttachedProperty<RainSetting>();
            if ((setting != null) && (!setting.Enable))
            {
                setting.Enable = true;
                modifiedEntities.Add(setting.Entity);
            }
        }

        return modifiedEntities.ToArray();
    }

    private List<RainArea> GetRainAreaChildren(RainArea[] allRainAreas, RainArea entity)
    {
        var childList = new List<RainArea>();
        // Depth-first: each child is followed by its descendants. The whole array is rescanned at
        // every level, and Parent links must form a tree or the recursion never ends.
        foreach (var child in allRainAreas.Where(ra => ra.Parent != null && ra.Parent == entity))
        {
            childList.Add(child);
            childList.AddRange(GetRainAreaChildren(allRainAreas, child));
        }

        return childList;
    }
    #endregion
}
